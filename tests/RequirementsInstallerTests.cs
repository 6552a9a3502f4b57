using System.Text;
using DotaTimer.Constants;
using DotaTimer.Services;
using Xunit;

namespace DotaTimer.Tests;

public class RequirementsInstallerTests : ServiceTest
{
    private string Recorded => File.ReadAllText(Path.Combine(StandIns, "args")).Trim();

    [Fact]
    public void PythonIsDownloadedWithProgressAndInstalledQuietly()
    {
        // The 200,000 '#' characters make the body larger than the 81,920-byte read buffer, so the
        // download needs more than one read and reports progress more than once. The shell treats
        // the padding as a comment.
        var script = Encoding.UTF8.GetBytes($"#!/bin/sh\necho \"$@\" > {StandIns}/args\n" + new string('#', 200_000));
        var installer = new RequirementsInstaller(Serving(new() { [UrlConstants.PythonDownloadUrl] = script }));
        var percents = new List<double?>();
        installer.PythonDownloadProgressChanged += percents.Add;
        installer.DownloadPython();
        Assert.Equal(script, File.ReadAllBytes(PathConstants.PythonInstallerPath));
        Assert.True(percents.Count > 1);
        Assert.Equal(100, percents.Last());
        // The downloaded file has no execute permission, so the mode is set before the installer
        // runs it as a script.
        File.SetUnixFileMode(PathConstants.PythonInstallerPath, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        installer.InstallPython();
        Assert.Equal("/quiet InstallAllUsers=1 PrependPath=1", Recorded);
    }

    [Fact]
    public void AFailedDownloadOrInstallerThrows()
    {
        // No URL is served, so the download gets a 404 and EnsureSuccessStatusCode throws
        // HttpRequestException.
        var installer = new RequirementsInstaller(Serving(new()));
        Assert.Throws<HttpRequestException>(installer.DownloadCuda);
        WriteScript(PathConstants.CudaInstallerPath, $"echo \"$@\" > {StandIns}/args; exit 3");
        // The script exits with code 3, so Install throws InvalidOperationException with both the
        // path and the code in its message.
        var exception = Assert.Throws<InvalidOperationException>(installer.InstallCuda);
        Assert.Contains(PathConstants.CudaInstallerPath, exception.Message);
        Assert.Contains("3", exception.Message);
        Assert.Equal("-s", Recorded);
    }

    [Fact]
    public void TorchIsInstalledWithPipFromTheCuda118Index()
    {
        // A python script placed first on PATH stands in for Python, so pip is never run.
        WriteScript(Path.Combine(StandIns, "python"), $"echo \"$@\" > {StandIns}/args");
        new RequirementsInstaller(Serving(new())).InstallTorch();
        Assert.Equal("-m pip install torch --index-url https://download.pytorch.org/whl/cu118", Recorded);
    }

    [Fact]
    public void CudnnIsDownloadedExtractedAndCopiedIntoTheCudaFolder()
    {
        var archive = Path.GetFileNameWithoutExtension(PathConstants.CudnnInstallerFileName);
        var zip = Zip(new() { [$"{archive}/bin/cudnn64_8.dll"] = "dll", [$"{archive}/include/cudnn.h"] = "h", [$"{archive}/lib/x64/cudnn.lib"] = "lib" });
        // Older files at both the extract and the copy destinations show that each step
        // overwrites.
        WriteScript(Path.Combine(PathConstants.LibsFolder, archive, "bin", "cudnn64_8.dll"), "older extract");
        WriteScript(Path.Combine(PathConstants.CudnnExtractedFolder, "bin", "cudnn64_8.dll"), "older copy");
        var installer = new RequirementsInstaller(Serving(new() { [UrlConstants.CudnnDownloadUrl] = zip }));
        installer.DownloadCudNN();
        installer.ExtractCudNN();
        installer.CopyCudNN();
        Assert.Equal("dll", File.ReadAllText(Path.Combine(PathConstants.CudnnExtractedFolder, "bin", "cudnn64_8.dll")));
        Assert.Equal("h", File.ReadAllText(Path.Combine(PathConstants.CudnnExtractedFolder, "include", "cudnn.h")));
        Assert.Equal("lib", File.ReadAllText(Path.Combine(PathConstants.CudnnExtractedFolder, "lib", "x64", "cudnn.lib")));
        // CudnnInstalled looks for the dll in the CUDA folder, so this confirms the files reached
        // the copy target.
        Assert.True(new RequirementsVerifier(Serving(new())).CudnnInstalled());
    }
}
