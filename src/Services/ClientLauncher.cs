using DotaTimer.Constants;
using System.Diagnostics;

namespace DotaTimer.Services;

public class ClientLauncher
{
    public void LaunchClient()
    {
        // The client runs on after the launcher shuts down, so its exit is not awaited.
        Process.Start(new ProcessStartInfo(PathConstants.ClientExePath) { WorkingDirectory = PathConstants.ClientFolder });
    }
}
