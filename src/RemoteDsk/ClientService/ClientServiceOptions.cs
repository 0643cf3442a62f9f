namespace Velbelix.RemoteDsk.ClientService;

/// <summary>
/// Bound from the "ClientService" section. The worker reads no setting yet: the pipe name is a
/// constant shared with the window, and signaling/relay is not part of this service.
/// </summary>
public sealed class ClientServiceOptions
{
}
