/*
 * One executable serves three roles, chosen by command-line flags. With --service it runs a
 * generic host registered as a Windows service, which runs ClientBackgroundWorker. With
 * --install-service it copies itself under Program Files and registers that copy through sc.exe;
 * with neither flag it shows the WPF window. InstallElevatedAsync links the window to the
 * installer by relaunching the same executable elevated with the install flag. The registered
 * service command line then passes --service back in.
 */
using Velbelix.RemoteDsk.ClientService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows;

namespace Velbelix.PortMapping.UserClient;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        if (args.Contains("--service", StringComparer.OrdinalIgnoreCase))
        {
            // Main is synchronous, so it blocks on the service host until the host shuts down.
            RunServiceAsync(args).GetAwaiter().GetResult();
            return;
        }
        if (args.Contains("--install-service", StringComparer.OrdinalIgnoreCase))
        {
            UnifiedClientServiceInstaller.Install();
            return;
        }

        var application = new App();
        application.InitializeComponent();
        application.Run(new MainWindow());
    }
    private static async Task RunServiceAsync(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        builder.Services.AddWindowsService(options => options.ServiceName = UnifiedClientServiceInstaller.ServiceName);
        // Options are bound from the ClientService configuration section. ValidateOnStart makes
        // their validation run when the host starts instead of on first use.
        builder.Services.AddOptions<ClientServiceOptions>().Bind(builder.Configuration.GetSection("ClientService")).ValidateOnStart();
        builder.Services.AddHostedService<ClientBackgroundWorker>();
        await builder.Build().RunAsync();
    }
}

public static class UnifiedClientServiceInstaller
{
    public const string ServiceName = "VELBELIX REMOTE DSK Client";
    /// <summary>
    /// An exit code of 0 from sc query counts as installed. With throwOnFailure false, a failure
    /// only returns a non-zero code.
    /// </summary>
    public static bool IsInstalled() => RunSc(false, "query", ServiceName) == 0;
    public static async Task InstallElevatedAsync()
    {
        // UseShellExecute must be true for the runas verb to request elevation. The child process
        // takes the --install-service branch of Main, and a non-zero exit code becomes an
        // exception.
        var startInfo = new ProcessStartInfo(Environment.ProcessPath!, "--install-service")
        {
            UseShellExecute = true,
            Verb = "runas"
        };
        using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Cannot start elevated installer.");
        await process.WaitForExitAsync();
        if (process.ExitCode != 0) throw new InvalidOperationException($"Service installation failed ({process.ExitCode}).");
    }
    public static void Install()
    {
        string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "VELBELIX REMOTE DSK", "Client");
        Directory.CreateDirectory(directory);
        string target = Path.Combine(directory, "VELBELIX-REMOTE-DSK-Client.exe");
        // A running service locks its executable, so it is stopped before the copy replaces it; the
        // start below runs it again.
        if (IsInstalled())
        {
            using var service = new ServiceController(ServiceName);
            if (service.Status != ServiceControllerStatus.Stopped)
            {
                service.Stop();
                // If the service has not stopped within 30 seconds, WaitForStatus throws, and the
                // install ends before the copy.
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
        }
        File.Copy(Environment.ProcessPath!, target, overwrite: true);
        // The existence check is repeated to choose between updating a registration and creating
        // one. The path is quoted because it contains spaces.
        if (IsInstalled()) RunSc(true, "config", ServiceName, "binPath=", $"\"{target}\" --service", "start=", "auto", "DisplayName=", ServiceName);
        else RunSc(true, "create", ServiceName, "binPath=", $"\"{target}\" --service", "start=", "auto", "DisplayName=", ServiceName);
        // After successive failures the service restarts after 5, 15 and 60 seconds, and the
        // failure count resets after 86400 seconds without failures.
        RunSc(true, "failure", ServiceName, "reset=", "86400", "actions=", "restart/5000/restart/15000/restart/60000");
        RunSc(true, "start", ServiceName);
    }
    private static int RunSc(bool throwOnFailure, params string[] args)
    {
        var startInfo = new ProcessStartInfo("sc.exe") { UseShellExecute = false, CreateNoWindow = true };
        // Each ArgumentList entry is quoted separately, so sc.exe receives option names such as
        // binPath= and their values as separate tokens.
        foreach (string argument in args) startInfo.ArgumentList.Add(argument);
        using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Cannot start Service Control Manager.");
        process.WaitForExit();
        if (throwOnFailure && process.ExitCode != 0) throw new InvalidOperationException($"sc.exe failed ({process.ExitCode}).");
        return process.ExitCode;
    }
}
