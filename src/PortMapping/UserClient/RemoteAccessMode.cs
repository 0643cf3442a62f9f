/*
 * Selects whether a connection is authorised by password or by remote approval.
 */
namespace Velbelix.PortMapping.UserClient;

public enum RemoteAccessMode
{
    Password = 0,
    LocalApproval = 1
}
