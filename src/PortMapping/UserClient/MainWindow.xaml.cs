/*
 * Code-behind for the user client window. The constructor loads per-user settings from
 * UserSettingsStore into the check boxes. When the window loads, it asks the background service
 * for its status and checks whether the service is installed. Save_Click builds a new settings
 * record from the controls, hashes any new access password and writes the record back through the
 * same store, so _settings holds whatever was last loaded or saved. Connect_Click checks a remote
 * ID and passes a connection request to the service. The install button relaunches the executable
 * elevated and then refreshes the status display.
 */
using Velbelix.RemoteDsk.UI;
using Velbelix.PortMapping.Shared;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Velbelix.PortMapping.UserClient;

public partial class MainWindow : Window
{
    private readonly UserSettingsStore _store = new();
    /// <summary>
    /// This record is replaced with a new copy through `with` in Save_Click; it is never changed in
    /// place.
    /// </summary>
    private UserClientSettings _settings;
    public MainWindow()
    {
        InitializeComponent();
        // InitializeComponent must run first because LoadSettings writes into the named controls,
        // and _settings must be loaded before LoadSettings reads it.
        _settings = _store.Load();
        LoadSettings();
        WpfLocalization.Attach(this, LocalizationHost);
        // Both handlers run when the Loaded event fires, in this order. The status query is async
        // void, so the install-button check runs without waiting for the service to reply.
        Loaded += LoadServiceStatusAsync;
        Loaded += UpdateServiceInstallButton;
    }
    private void UpdateServiceInstallButton(object sender, RoutedEventArgs e)
    {
        bool installed = UnifiedClientServiceInstaller.IsInstalled();
        InstallServiceButton.Content = installed ? "Служба установлена" : "Установить как службу";
        InstallServiceButton.IsEnabled = !installed;
    }
    private async void InstallService_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        // Disabling the button first stops a second click while the elevated installer is still
        // running.
        button.IsEnabled = false;
        try
        {
            await UnifiedClientServiceInstaller.InstallElevatedAsync();
            button.Content = "Служба установлена";
            // The short pause gives the new service time to answer before the status panel is
            // refreshed. After a successful install the button stays disabled.
            await Task.Delay(700);
            LoadServiceStatusAsync(this, new RoutedEventArgs());
        }
        catch (Win32Exception exception) when (exception.NativeErrorCode == 1223)
        {
            // For native error 1223 the button is silently put back to its install label. Any
            // other exception re-enables the button and shows the exception text in an error box.
            button.IsEnabled = true;
            button.Content = "Установить как службу";
        }
        catch (Exception exception)
        {
            button.IsEnabled = true;
            MessageBox.Show(exception.Message, "VELBELIX REMOTE DSK", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    private async void LoadServiceStatusAsync(object sender, RoutedEventArgs e)
    {
        var status = await ClientServiceConnection.GetStatusAsync(CancellationToken.None);
        // A null status is treated as the service not answering. The status! below relies on
        // running being true only when status is non-null.
        bool running = status is not null;
        ServiceDot.Fill = Brush(running ? "#39E7C1" : "#FF9AA9");
        ServiceStateText.Text = running ? "Локальная служба запущена" : "Локальная служба недоступна";
        ConnectionStatus.Text = running ? $"Служба: {status!.State}. Ожидание защищённого signaling/relay." : "Фоновая служба не отвечает. Входящие подключения сейчас невозможны.";
    }
    private void LoadSettings()
    {
        DeviceCodeText.Text = _settings.DeviceCode;
        UnattendedBox.IsChecked = _settings.UnattendedEnabled;
        ViewScreenBox.IsChecked = Has(RemoteCapability.ViewScreen);
        ControlInputBox.IsChecked = Has(RemoteCapability.ControlInput);
        FilesBox.IsChecked = Has(RemoteCapability.FileTransfer);
        TerminalBox.IsChecked = Has(RemoteCapability.Terminal);
        CameraBox.IsChecked = Has(RemoteCapability.Camera);
        MicrophoneBox.IsChecked = Has(RemoteCapability.Microphone);
        SpeakersBox.IsChecked = Has(RemoteCapability.Speakers);
        // Calling the handler directly makes the access password box's enabled state match the
        // loaded unattended flag from the start.
        Unattended_Changed(this, new RoutedEventArgs());
    }
    /// <summary>
    /// Tests one flag of the stored bit set. For example, with ViewScreen | FileTransfer stored,
    /// Has(FileTransfer) is true and Has(Camera) is false.
    /// </summary>
    private bool Has(RemoteCapability capability) => _settings.Capabilities.HasFlag(capability);
    private static SolidColorBrush Brush(string color) => new((Color)ColorConverter.ConvertFromString(color));
    private void AccessMode_Changed(object sender, RoutedEventArgs e)
    {
        // The null checks cover the handler running before these controls exist. The remote
        // password box is enabled only in password mode.
        if (RemotePasswordBox is not null) RemotePasswordBox.IsEnabled = PasswordMode?.IsChecked == true;
    }
    private void Unattended_Changed(object sender, RoutedEventArgs e)
    {
        if (AccessPasswordBox is not null) AccessPasswordBox.IsEnabled = UnattendedBox.IsChecked == true;
    }
    private async void Connect_Click(object sender, RoutedEventArgs e)
    {
        ConnectValidationText.Text = string.Empty;
        // Removing spaces turns an ID typed in groups, such as "482 913 507", into "482913507",
        // which passes the check for 6 to 32 letters or digits. "abc-123" fails because of the
        // hyphen.
        string remoteId = RemoteIdBox.Text.Trim().Replace(" ", string.Empty, StringComparison.Ordinal);
        if (remoteId.Length is < 6 or > 32 || remoteId.Any(character => !char.IsLetterOrDigit(character)))
        {
            ConnectValidationText.Text = "Введите корректный ID клиента или агента.";
            return;
        }
        // Any state other than ApprovalMode being checked, including null, selects password mode.
        RemoteAccessMode mode = ApprovalMode.IsChecked == true ? RemoteAccessMode.LocalApproval : RemoteAccessMode.Password;
        if (mode == RemoteAccessMode.Password && string.IsNullOrWhiteSpace(RemotePasswordBox.Password))
        {
            ConnectValidationText.Text = "Введите пароль или выберите подтверждение на удалённом устройстве.";
            return;
        }
        // The request carries the ID, the mode and a flag saying whether a password is used. The
        // reply's Accepted value picks the text colour, and its Message is shown unchanged.
        var preparation = await ClientServiceConnection.PrepareConnectionAsync(new RemoteConnectionRequest(remoteId, mode, mode == RemoteAccessMode.Password), CancellationToken.None);
        ConnectValidationText.Foreground = Brush(preparation.Accepted ? "#39E7C1" : "#FFB86B");
        ConnectValidationText.Text = preparation.Message;
        // The typed password is cleared whatever the outcome.
        RemotePasswordBox.Clear();
    }
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        ValidationText.Text = string.Empty;
        bool unattended = UnattendedBox.IsChecked == true;
        // Starting from the stored hash means an empty box keeps the current password. A non-empty
        // entry shorter than 10 characters stops the save before anything is written.
        string? passwordHash = _settings.PasswordHash;
        if (!string.IsNullOrEmpty(AccessPasswordBox.Password))
        {
            if (AccessPasswordBox.Password.Length < 10)
            {
                ValidationText.Text = "Пароль должен содержать минимум 10 символов.";
                return;
            }
            passwordHash = UserSettingsStore.HashPassword(AccessPasswordBox.Password);
        }
        if (unattended && string.IsNullOrWhiteSpace(passwordHash))
        {
            ValidationText.Text = "Для постоянного доступа задайте пароль.";
            return;
        }
        // Capabilities are rebuilt from None, so unchecked boxes drop their flags. For example,
        // checking only View and Files gives ViewScreen | FileTransfer.
        var capabilities = RemoteCapability.None;
        if (ViewScreenBox.IsChecked == true) capabilities |= RemoteCapability.ViewScreen;
        if (ControlInputBox.IsChecked == true) capabilities |= RemoteCapability.ControlInput;
        if (FilesBox.IsChecked == true) capabilities |= RemoteCapability.FileTransfer;
        if (TerminalBox.IsChecked == true) capabilities |= RemoteCapability.Terminal;
        if (CameraBox.IsChecked == true) capabilities |= RemoteCapability.Camera;
        if (MicrophoneBox.IsChecked == true) capabilities |= RemoteCapability.Microphone;
        if (SpeakersBox.IsChecked == true) capabilities |= RemoteCapability.Speakers;
        // Turning unattended access off discards the password hash, so turning it back on later
        // needs a new password.
        _settings = _settings with { UnattendedEnabled = unattended, PasswordHash = unattended ? passwordHash : null, Capabilities = capabilities };
        _store.Save(_settings);
        AccessPasswordBox.Clear();
        MessageBox.Show("Настройки сохранены локально. Служба применит их после реализации канала синхронизации.", "VELBELIX REMOTE DSK", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
