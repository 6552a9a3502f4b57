/*
 * Answers yes-or-no checks for the launcher: whether the launcher, client and server exes match
 * the version text served at their URLs, whether an NVIDIA adapter, Python and torch respond, and
 * whether the CUDA and cuDNN files are in the CUDA folder. Program checks go through TryRun, so a
 * missing program counts as a failed check and does not throw. Version checks still throw when the
 * HTTP request fails.
 */
using DotaTimer.Constants;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace DotaTimer.Services;

public class RequirementsVerifier
{
    private readonly HttpClient _httpClient;

    public RequirementsVerifier(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public bool IsLauncherUpToDate() => IsUpToDate(PathConstants.LauncherPath, UrlConstants.LauncherVersionUrl);

    /// <summary>
    /// File.Exists is checked first, so a missing exe returns false without fetching the version.
    /// </summary>
    public bool UpToDateClientInstalled() => File.Exists(PathConstants.ClientExePath) && IsUpToDate(PathConstants.ClientExePath, UrlConstants.ClientVersionUrl);

    public bool UpToDateServerInstalled() => File.Exists(PathConstants.ServerExePath) && IsUpToDate(PathConstants.ServerExePath, UrlConstants.ServerVersionUrl);

    public bool VideoAdapterMatches()
    {
        // CUDA 11.8 needs an NVIDIA adapter; nvidia-smi -L prints one "GPU n: …" line for each.
        var (exitCode, output) = TryRun("nvidia-smi", "-L");
        return exitCode == 0 && output.Split('\n').Any(line => line.StartsWith("GPU"));
    }

    public bool PythonInstalled() => TryRun("python", "--version").ExitCode == 0;

    public bool TorchInstalled() => TryRun("python", "-c \"import torch\"").ExitCode == 0;

    public bool CudaInstalled() => File.Exists(Path.Combine(PathConstants.CudnnExtractedFolder, "bin", "nvcc.exe"));

    public bool CudnnInstalled() => File.Exists(Path.Combine(PathConstants.CudnnExtractedFolder, "bin", "cudnn64_8.dll"));

    private bool IsUpToDate(string exePath, string versionUrl)
    {
        var newestVersion = _httpClient.GetStringAsync(versionUrl).GetAwaiter().GetResult().Trim();
        return newestVersion == FileVersionInfo.GetVersionInfo(exePath).FileVersion;
    }

    private static (int ExitCode, string Output) TryRun(string fileName, string arguments)
    {
        try
        {
            return ProcessRunner.Run(fileName, arguments);
        }
        catch (Win32Exception)
        {
            // The program is not installed or not on PATH.
            return (-1, string.Empty);
        }
    }
}
