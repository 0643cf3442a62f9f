namespace Velbelix.PortMapping.Shared;

/// <summary>
/// The values follow the order of the language picker's items, which WpfLocalization casts from
/// SelectedIndex.
/// </summary>
public enum UiLanguage
{
    English = 0,
    German = 1,
    Ukrainian = 2
}
