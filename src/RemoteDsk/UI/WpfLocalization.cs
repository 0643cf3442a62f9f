/*
 * Adds a clickable badge and a language selector to a WPF window, either inside a given host panel
 * or layered over the window's existing content, and translates each TextBlock and string-content
 * ContentControl in the window's logical tree. The chosen language is stored as the enum name in a
 * per-user text file: Load reads it and Save writes it. Attach must run after the window's content
 * is set, because it wraps that content. Translation runs when the window's Loaded event fires and
 * again on every selection change.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Velbelix.PortMapping.Shared;

namespace Velbelix.RemoteDsk.UI;

public static class WpfLocalization
{
    /// <summary>
    /// Save creates the folder on demand, and Load falls back to English while the file is missing
    /// or unreadable.
    /// </summary>
    private static readonly string LanguagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VELBELIX", "RemoteDsk", "language.txt");

    /// <summary>
    /// If there is no host panel and the window's content is not a UIElement, such as null or a
    /// plain string, nothing is attached and no Loaded handler is added.
    /// </summary>
    public static void Attach(Window window, Panel? integratedHost = null)
    {
        var controls = CreateControls(window);
        if (integratedHost is not null)
        {
            integratedHost.Children.Add(controls);
        }
        else if (window.Content is UIElement originalContent)
        {
            var overlay = new Grid();
            // The content is detached first because a UIElement can have only one logical parent;
            // adding it to the grid while it is still the window's content would fail.
            window.Content = null;
            overlay.Children.Add(originalContent);
            controls.HorizontalAlignment = HorizontalAlignment.Right;
            controls.VerticalAlignment = VerticalAlignment.Top;
            controls.Margin = new Thickness(0, 10, 14, 0);
            // The controls share the grid cell with the original content, and this Z index keeps
            // them drawn above it.
            Panel.SetZIndex(controls, 1000);
            overlay.Children.Add(controls);
            window.Content = overlay;
        }
        else
        {
            return;
        }

        // Translation waits for Loaded so that the whole logical tree exists when Apply walks it.
        window.Loaded += (_, _) => Apply(window, Load());
    }

    private static StackPanel CreateControls(Window window)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };

        var author = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(14, 35, 65)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(44, 103, 170)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(9, 5, 9, 5),
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = "https://vendor.example",
            Child = new TextBlock
            {
                Text = "🇺🇦  Зроблено в Україні",
                Foreground = new SolidColorBrush(Color.FromRgb(116, 187, 255)),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold
            }
        };
        // UseShellExecute lets the operating system's default handler open the address that the
        // tooltip shows.
        author.MouseLeftButtonUp += (_, _) =>
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example") { UseShellExecute = true });

        var selector = new ComboBox
        {
            Width = 110,
            Height = 30,
            ItemsSource = new[] { "English", "Deutsch", "Українська" },
            SelectedIndex = (int)Load(),
            ToolTip = "Language / Sprache / Мова"
        };
        selector.SelectionChanged += (_, _) =>
        {
            // With no selection the index is -1, and Math.Max maps it to enum value 0.
            var language = (UiLanguage)Math.Max(0, selector.SelectedIndex);
            Save(language);
            Apply(window, language);
        };

        panel.Children.Add(author);
        panel.Children.Add(selector);
        return panel;
    }

    /// <summary>
    /// Children are handled before the node itself, so the whole subtree is translated depth-first.
    /// </summary>
    private static void Apply(DependencyObject root, UiLanguage language)
    {
        // Plain strings in the logical tree are not DependencyObjects and are skipped here; their
        // containing ContentControl handles them.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            Apply(child, language);
        // Tag holds each text's untranslated value and the translation last written, so later passes
        // translate from that original rather than from an earlier translation; a text changed since
        // that pass becomes the new original.
        if (root is TextBlock textBlock && (textBlock.Tag is not LocalizationOriginal shownText || shownText.Translated != textBlock.Text))
            textBlock.Tag = new LocalizationOriginal(textBlock.Text);
        if (root is ContentControl { Content: string stringContent } contentControl && (contentControl.Tag is not LocalizationOriginal shownContent || shownContent.Translated != stringContent))
            contentControl.Tag = new LocalizationOriginal(stringContent);

        // A data-bound text is left alone, because a local value would replace its binding.
        if (root is TextBlock block && block.Tag is LocalizationOriginal originalText && !BindingOperations.IsDataBound(block, TextBlock.TextProperty))
        {
            block.Text = UiLocalization.Translate(originalText.Value, language);
            block.Tag = originalText with { Translated = block.Text };
        }
        if (root is ContentControl { Content: string } control && control.Tag is LocalizationOriginal originalContent && !BindingOperations.IsDataBound(control, ContentControl.ContentProperty))
        {
            control.Content = UiLocalization.Translate(originalContent.Value, language);
            control.Tag = originalContent with { Translated = (string)control.Content };
        }
    }

    private static UiLanguage Load()
    {
        // Any read error or text that does not parse gives English.
        try { return Enum.TryParse<UiLanguage>(File.ReadAllText(LanguagePath), out var value) ? value : UiLanguage.English; }
        catch { return UiLanguage.English; }
    }

    private static void Save(UiLanguage language)
    {
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(LanguagePath)!);
        File.WriteAllText(LanguagePath, language.ToString());
    }

    /// <summary>
    /// Translated is what Apply last wrote. Comparing it with the current text shows whether
    /// something else has changed the text since then.
    /// </summary>
    private sealed record LocalizationOriginal(string Value, string? Translated = null);
}
