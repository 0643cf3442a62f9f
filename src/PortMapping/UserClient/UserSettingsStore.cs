/*
 * Keeps per-user client settings as indented JSON under local application data. Load returns the
 * stored record. If the file is missing or not valid JSON, Load creates and saves defaults: a
 * random device code, unattended access off, no password hash and screen viewing only.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Velbelix.PortMapping.Shared;

namespace Velbelix.PortMapping.UserClient;

public sealed record UserClientSettings(string DeviceCode, bool UnattendedEnabled, string? PasswordHash, RemoteCapability Capabilities);

public sealed class UserSettingsStore
{
    private static readonly string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VELBELIX", "RemoteSupport", "user.settings.json");
    public UserClientSettings Load()
    {
        if (File.Exists(SettingsPath))
        {
            // A file holding JSON null yields fresh defaults that are returned but not saved. An
            // unparseable file falls through and is overwritten with defaults.
            try { return JsonSerializer.Deserialize<UserClientSettings>(File.ReadAllText(SettingsPath)) ?? Create(); }
            catch (JsonException) { }
        }
        var settings = Create();
        Save(settings);
        return settings;
    }
    public void Save(UserClientSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));
    }
    public static string HashPassword(string password)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 210_000, HashAlgorithmName.SHA256, 32);
        // A new 16-byte salt on each call means the same password gives a different string each
        // time. The Base64 salt and hash follow the scheme and iteration count, separated by $.
        return $"pbkdf2-sha256$210000${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
    }
    private static UserClientSettings Create()
    {
        return new UserClientSettings(CreateDeviceCode(), false, null, RemoteCapability.ViewScreen);
    }
    private static string CreateDeviceCode()
    {
        // The upper bound is exclusive, so the value always has nine digits. For example,
        // 482913507 is formatted as "482 913 507".
        int value = RandomNumberGenerator.GetInt32(100_000_000, 1_000_000_000);
        string code = value.ToString();
        return $"{code[..3]} {code[3..6]} {code[6..]}";
    }
}
