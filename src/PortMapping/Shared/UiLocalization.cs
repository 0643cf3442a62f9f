namespace Velbelix.PortMapping.Shared;

/// <summary>
/// Maps each window text and the picker's badge to English, German and Ukrainian; the table is
/// never written after it is built.
/// </summary>
public static class UiLocalization
{
    /// <summary>
    /// Keyed by the original text of the window (Russian) and of the picker's badge (Ukrainian).
    /// </summary>
    private static readonly Dictionary<string, (string English, string German, string Ukrainian)> Texts = new()
    {
        ["Проверка локальной службы..."] = ("Checking the local service...", "Lokaler Dienst wird geprüft...", "Перевірка локальної служби..."),
        ["Установить как службу"] = ("Install as service", "Als Dienst installieren", "Встановити як службу"),
        ["ID клиента или агента"] = ("Client or agent ID", "Client- oder Agent-ID", "ID клієнта або агента"),
        ["Вход по паролю"] = ("Sign in with password", "Anmeldung mit Passwort", "Вхід за паролем"),
        ["Подтверждение на удалённом устройстве"] = ("Approval on the remote device", "Bestätigung auf dem entfernten Gerät", "Підтвердження на віддаленому пристрої"),
        ["Пароль удалённого устройства"] = ("Remote device password", "Passwort des entfernten Geräts", "Пароль віддаленого пристрою"),
        ["Подключиться"] = ("Connect", "Verbinden", "Підключитися"),
        ["Код устройства"] = ("Device code", "Gerätecode", "Код пристрою"),
        ["Постоянный доступ без подтверждения"] = ("Permanent access without approval", "Dauerhafter Zugriff ohne Bestätigung", "Постійний доступ без підтвердження"),
        ["Пароль постоянного доступа"] = ("Permanent access password", "Passwort für dauerhaften Zugriff", "Пароль постійного доступу"),
        ["Разрешённые возможности"] = ("Allowed capabilities", "Erlaubte Funktionen", "Дозволені можливості"),
        ["Просмотр экрана"] = ("View screen", "Bildschirm ansehen", "Перегляд екрана"),
        ["Управление мышью и клавиатурой"] = ("Mouse and keyboard control", "Maus- und Tastatursteuerung", "Керування мишею та клавіатурою"),
        ["Передача файлов"] = ("File transfer", "Dateiübertragung", "Передача файлів"),
        ["Терминал"] = ("Terminal", "Terminal", "Термінал"),
        ["Камера"] = ("Camera", "Kamera", "Камера"),
        ["Микрофон"] = ("Microphone", "Mikrofon", "Мікрофон"),
        ["Динамики"] = ("Speakers", "Lautsprecher", "Динаміки"),
        ["Сохранить"] = ("Save", "Speichern", "Зберегти"),
        ["🇺🇦  Зроблено в Україні"] = ("🇺🇦  Made in Ukraine", "🇺🇦  Hergestellt in der Ukraine", "🇺🇦  Зроблено в Україні")
    };

    /// <summary>
    /// Texts outside the table, such as the device code, and languages outside the enum come back
    /// unchanged.
    /// </summary>
    public static string Translate(string original, UiLanguage language)
    {
        // Lookup uses the default ordinal, case-sensitive comparison, so a text differing by one
        // character or a trailing space comes back untranslated. A null text throws.
        if (!Texts.TryGetValue(original, out var texts)) return original;
        // Only three languages have a column. Any other enum value, including an undefined integer
        // cast to the enum, returns the key itself.
        return language switch
        {
            UiLanguage.English => texts.English,
            UiLanguage.German => texts.German,
            UiLanguage.Ukrainian => texts.Ukrainian,
            _ => original
        };
    }
}
