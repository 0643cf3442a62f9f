using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Velbelix.PortMapping.UserClient;

namespace Velbelix.RemoteDsk.ClientService;

/// <summary>
/// Answers the window's requests on the local pipe while the host runs, one connection at a time.
/// </summary>
public sealed class ClientBackgroundWorker(ILogger<ClientBackgroundWorker> logger) : BackgroundService
{
    private const string State = "работает";

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await using var pipe = CreatePipe();
            try
            {
                await pipe.WaitForConnectionAsync(stoppingToken);
                await AnswerAsync(pipe, stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested) { }
            catch (Exception exception) when (exception is IOException or JsonException)
            {
                // A window that disconnects or sends garbage must not stop the service.
                logger.LogWarning(exception, "Local pipe request failed.");
            }
        }
    }

    private static async Task AnswerAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(pipe, leaveOpen: true);
        await using var writer = new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true };
        string? command = await reader.ReadLineAsync(cancellationToken);
        string? body = await reader.ReadLineAsync(cancellationToken);
        string? answer = command switch
        {
            ClientServiceConnection.StatusCommand => JsonSerializer.Serialize(new ClientServiceStatus(State)),
            ClientServiceConnection.PrepareCommand when body is not null => JsonSerializer.Serialize(Prepare(JsonSerializer.Deserialize<RemoteConnectionRequest>(body))),
            _ => null
        };
        if (answer is not null) await writer.WriteLineAsync(answer.AsMemory(), cancellationToken);
    }

    /// <summary>
    /// Applies the window's own rule again, since any local process can write to the pipe.
    /// </summary>
    private static ConnectionPreparation Prepare(RemoteConnectionRequest? request)
    {
        if (request?.RemoteId is not { Length: >= 6 and <= 32 } remoteId || !remoteId.All(char.IsLetterOrDigit))
            return new ConnectionPreparation(false, "Некорректный ID клиента или агента: нужно от 6 до 32 букв или цифр.");
        string mode = request.Mode == RemoteAccessMode.LocalApproval ? "подтверждение на удалённом устройстве" : "вход по паролю";
        return new ConnectionPreparation(true, $"Подключение к {remoteId} подготовлено ({mode}). Ожидание защищённого signaling/relay.");
    }

    private static NamedPipeServerStream CreatePipe()
    {
        if (!OperatingSystem.IsWindows())
            return new NamedPipeServerStream(ClientServiceConnection.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        // The service runs as LocalSystem and the window as the signed-in user, whom the default
        // pipe security refuses write access.
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
        return NamedPipeServerStreamAcl.Create(ClientServiceConnection.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
    }
}
