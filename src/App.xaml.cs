/*
 * Builds one HttpClient, gives that same client to the verifier and both installers, then shows
 * the main window built from these services.
 */
using DotaTimer.Services;
using System.Net.Http;
using System.Windows;

namespace DotaTimer;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var httpClient = new HttpClient();
        var mainWindow = new MainWindow(new RequirementsVerifier(httpClient), new ClientInstaller(httpClient), new RequirementsInstaller(httpClient), new ClientLauncher());
        mainWindow.Show();
    }
}
