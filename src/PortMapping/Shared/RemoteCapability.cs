namespace Velbelix.PortMapping.Shared;

/// <summary>
/// One bit per capability, so the settings file stores any combination as one number.
/// </summary>
[Flags]
public enum RemoteCapability
{
    None = 0,
    ViewScreen = 1,
    ControlInput = 2,
    FileTransfer = 4,
    Terminal = 8,
    Camera = 16,
    Microphone = 32,
    Speakers = 64
}
