/*
 * Tests the requirements verifier in three ways: a fake HttpClient serves the version text, the
 * built assembly is copied to the exe paths so its FileVersion can be read, and shell scripts
 * replace nvidia-smi and python so their exit codes and output drive each check.
 */
using System.Text;
using DotaTimer.Constants;
using DotaTimer.Services;
using Xunit;

namespace DotaTimer.Tests;

public class RequirementsVerifierTests : ServiceTest
{
    private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    /// <summary>Places the built launcher assembly, whose FileVersion is 1.0.0.0, as the exe whose version is read.</summary>
    private static void PlaceBuiltAssembly(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Copying the assembly gives a real file with version resources for FileVersionInfo to
        // read.
        File.Copy(typeof(RequirementsVerifier).Assembly.Location, path, true);
    }

    [Fact]
    public void LauncherIsUpToDateOnlyWhenItsFileVersionIsTheNewest()
    {
        PlaceBuiltAssembly(PathConstants.LauncherPath);
        Assert.True(new RequirementsVerifier(Serving(new() { [UrlConstants.LauncherVersionUrl] = Text("1.0.0.0\n") })).IsLauncherUpToDate());
        Assert.False(new RequirementsVerifier(Serving(new() { [UrlConstants.LauncherVersionUrl] = Text("1.0.1.0") })).IsLauncherUpToDate());
        // Nothing is served, so the version request gets a 404 and GetStringAsync throws.
        Assert.Throws<HttpRequestException>(() => new RequirementsVerifier(Serving(new())).IsLauncherUpToDate());
    }

    [Fact]
    public void ClientAndServerAreUpToDateOnlyWhenInstalledInTheNewestVersion()
    {
        var verifier = new RequirementsVerifier(Serving(new() { [UrlConstants.ClientVersionUrl] = Text("1.0.0.0"), [UrlConstants.ServerVersionUrl] = Text("2.0.0.0") }));
        // Neither exe exists yet, so both checks return false before any version is fetched.
        Assert.False(verifier.UpToDateClientInstalled());
        Assert.False(verifier.UpToDateServerInstalled());
        PlaceBuiltAssembly(PathConstants.ClientExePath);
        PlaceBuiltAssembly(PathConstants.ServerExePath);
        Assert.True(verifier.UpToDateClientInstalled());
        Assert.False(verifier.UpToDateServerInstalled());
    }

    [Fact]
    public void VideoAdapterMatchesWhenNvidiaSmiListsAGpu()
    {
        var verifier = new RequirementsVerifier(Serving(new()));
        var nvidiaSmi = Path.Combine(StandIns, "nvidia-smi");
        // The script prints a GPU line only when called with -L, so this also checks the argument.
        WriteScript(nvidiaSmi, "[ \"$1\" = -L ] && echo 'GPU 0: NVIDIA GeForce RTX 3060 (UUID: GPU-1)'");
        Assert.True(verifier.VideoAdapterMatches());
        WriteScript(nvidiaSmi, "echo 'No devices were found'");
        Assert.False(verifier.VideoAdapterMatches());
        // A GPU line with a nonzero exit code still fails, because the exit code is checked first.
        WriteScript(nvidiaSmi, "echo 'GPU 0: NVIDIA GeForce RTX 3060'; exit 9");
        Assert.False(verifier.VideoAdapterMatches());
    }

    [Fact]
    public void PythonAndTorchAreInstalledWhenPythonAnswers()
    {
        var verifier = new RequirementsVerifier(Serving(new()));
        var python = Path.Combine(StandIns, "python");
        // The script's exit status is the result of its test, which is zero only for --version, so
        // the torch check fails.
        WriteScript(python, "[ \"$*\" = --version ]");
        Assert.True(verifier.PythonInstalled());
        Assert.False(verifier.TorchInstalled());
        WriteScript(python, "[ \"$*\" = '-c import torch' ]");
        Assert.True(verifier.TorchInstalled());
    }

    [Fact]
    public void AToolThatIsNotThereFailsItsCheck()
    {
        Environment.SetEnvironmentVariable("PATH", StandIns + ":/usr/bin:/bin");
        var verifier = new RequirementsVerifier(Serving(new()));
        Assert.False(verifier.PythonInstalled());
        Assert.False(verifier.VideoAdapterMatches());
    }

    [Fact]
    public void CudaIsInstalledWhenNvccIsInTheCudaFolder()
    {
        var verifier = new RequirementsVerifier(Serving(new()));
        Assert.False(verifier.CudaInstalled());
        // nvcc.exe is placed in the folder that CudaInstalled checks, while the cuDNN dll is still
        // missing.
        WriteScript(Path.Combine(PathConstants.CudnnExtractedFolder, "bin", "nvcc.exe"), "");
        Assert.True(verifier.CudaInstalled());
        Assert.False(verifier.CudnnInstalled());
    }
}
