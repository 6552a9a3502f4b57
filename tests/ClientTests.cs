/*
 * Checks the client installer and launcher using zips served by a fake HttpClient and shell
 * scripts standing in for the client exe.
 */
using DotaTimer.Constants;
using DotaTimer.Services;
using Xunit;

namespace DotaTimer.Tests;

public class ClientTests : ServiceTest
{
    [Fact]
    public void InstallClientReplacesTheClientFolderFiles()
    {
        // An older exe is written first, so the test shows that extraction overwrites it.
        WriteScript(PathConstants.ClientExePath, "older client");
        var zip = Zip(new() { [PathConstants.ClientExeFileName] = "client", ["data/model.bin"] = "model" });
        new ClientInstaller(Serving(new() { [UrlConstants.ClientDownloadUrl] = zip })).InstallClient();
        Assert.Equal("client", File.ReadAllText(PathConstants.ClientExePath));
        Assert.Equal("model", File.ReadAllText(Path.Combine(PathConstants.ClientFolder, "data", "model.bin")));
    }

    [Fact]
    public void InstallServerReportsProgressAndFillsTheServerFolder()
    {
        var zip = Zip(new() { [PathConstants.ServerExeFileName] = "server" });
        var installer = new ClientInstaller(Serving(new() { [UrlConstants.ServerDownloadUrl] = zip }));
        var percents = new List<double?>();
        installer.ServerDownloadProgressChanged += percents.Add;
        installer.InstallServer();
        // The served zip has a known length, so the last report is 100 percent.
        Assert.Equal(100, percents.Last());
        Assert.Equal("server", File.ReadAllText(PathConstants.ServerExePath));
    }

    [Fact]
    public void LaunchClientStartsTheClientInItsFolder()
    {
        // The script touches a relative path, so the marker lands in the client folder only if the
        // working directory is set.
        WriteScript(PathConstants.ClientExePath, "touch launched");
        new ClientLauncher().LaunchClient();
        var marker = Path.Combine(PathConstants.ClientFolder, "launched");
        // The launch is not awaited, so the test polls for the marker up to 100 times at 50 ms,
        // about five seconds.
        for (var i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(50);
        Assert.True(File.Exists(marker));
    }
}
