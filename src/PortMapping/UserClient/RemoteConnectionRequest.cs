namespace Velbelix.PortMapping.UserClient;

/// <summary>
/// Sent from the window to the local service; the mode travels as its number.
/// </summary>
public sealed record RemoteConnectionRequest(string RemoteId, RemoteAccessMode Mode, bool PasswordRequired);
