using System.Security.Cryptography;
using Velbelix.PortMapping.Shared;

namespace Velbelix.PortMapping.UserClient.Tests;

public sealed class UserSettingsStoreTests
{
    // LocalApplicationData follows XDG_DATA_HOME on Linux, so the store's file lands in a temporary
    // folder instead of the real profile.
    static UserSettingsStoreTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("velbelix-tests-").FullName);

    /// <summary>
    /// The static constructor runs before this property is first read, so the path resolves under
    /// the temporary folder.
    /// </summary>
    private static string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VELBELIX", "RemoteSupport", "user.settings.json");

    [Fact]
    public void FirstLoadSavesDefaultsAndSavedSettingsComeBack()
    {
        // Deleting first forces the first-load path even if another test left a file. A missing
        // file does not throw.
        File.Delete(SettingsPath);
        var store = new UserSettingsStore();

        var defaults = store.Load();

        // The format is "123 456 789": nine digits in groups of three, and the first digit is
        // never zero.
        Assert.Matches(@"^[1-9]\d{2} \d{3} \d{3}$", defaults.DeviceCode);
        Assert.Equal(new UserClientSettings(defaults.DeviceCode, false, null, RemoteCapability.ViewScreen), defaults);
        Assert.True(File.Exists(SettingsPath));
        var changed = defaults with { UnattendedEnabled = true, PasswordHash = UserSettingsStore.HashPassword("0123456789"), Capabilities = RemoteCapability.ViewScreen | RemoteCapability.Terminal };
        store.Save(changed);
        // A new store reads the file, so this checks the saved JSON rather than an in-memory copy.
        Assert.Equal(changed, new UserSettingsStore().Load());
    }

    [Fact]
    public void CorruptFileIsReplacedByFreshDefaults()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, "{ not json");

        var settings = new UserSettingsStore().Load();

        Assert.Equal(RemoteCapability.ViewScreen, settings.Capabilities);
        // A second load returns the same settings, including the random device code, so the
        // replacement defaults were written to disk.
        Assert.Equal(settings, new UserSettingsStore().Load());
    }

    [Fact]
    public void HashPasswordStoresItsParametersAndANewSalt()
    {
        string first = UserSettingsStore.HashPassword("correct horse");
        string[] parts = first.Split('$');

        // The format is "pbkdf2-sha256$210000$salt$hash".
        Assert.Equal(["pbkdf2-sha256", "210000"], parts[..2]);
        byte[] salt = Convert.FromBase64String(parts[2]);
        Assert.Equal(16, salt.Length);
        Assert.Equal(parts[3], Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2("correct horse", salt, 210_000, HashAlgorithmName.SHA256, 32)));
        // Each call draws a new salt, so hashing the same password twice gives different strings.
        Assert.NotEqual(first, UserSettingsStore.HashPassword("correct horse"));
    }
}
