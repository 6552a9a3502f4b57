/*
 * Downloads the Python, CUDA and cuDNN installers with a progress event for each, runs the Python
 * and CUDA installers silently, unpacks cuDNN and copies its files into the CUDA folder, and
 * installs torch through pip. The cuDNN steps must run in order: DownloadCudNN writes the zip,
 * ExtractCudNN unpacks it under the libs folder, and CopyCudNN reads the folder that extraction
 * produced.
 */
using DotaTimer.Constants;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;

namespace DotaTimer.Services;

public class RequirementsInstaller
{
    private readonly HttpClient _httpClient;

    public event Action<double?> PythonDownloadProgressChanged;
    public event Action<double?> CudaDownloadProgressChanged;
    public event Action<double?> CudnnDownloadProgressChanged;

    public RequirementsInstaller(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// The folder the cuDNN archive holds, named as the archive without ".zip".
    /// </summary>
    private static string CudnnFolder => Path.Combine(PathConstants.LibsFolder, Path.GetFileNameWithoutExtension(PathConstants.CudnnInstallerFileName));

    public void DownloadPython() => FileDownloader.Download(_httpClient, UrlConstants.PythonDownloadUrl, PathConstants.PythonInstallerPath, PythonDownloadProgressChanged);

    public void DownloadCuda() => FileDownloader.Download(_httpClient, UrlConstants.CudaDownloadUrl, PathConstants.CudaInstallerPath, CudaDownloadProgressChanged);

    public void DownloadCudNN() => FileDownloader.Download(_httpClient, UrlConstants.CudnnDownloadUrl, PathConstants.CudnnInstallerPath, CudnnDownloadProgressChanged);

    public void InstallPython() => Install(PathConstants.PythonInstallerPath, "/quiet InstallAllUsers=1 PrependPath=1");

    public void InstallCuda() => Install(PathConstants.CudaInstallerPath, "-s");

    public void ExtractCudNN() => ZipFile.ExtractToDirectory(PathConstants.CudnnInstallerPath, PathConstants.LibsFolder, true);

    public void CopyCudNN()
    {
        // Each file keeps its path relative to the extracted folder, so bin/cudnn64_8.dll lands in
        // bin under the target. Existing files are overwritten.
        foreach (var file in Directory.GetFiles(CudnnFolder, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(PathConstants.CudnnExtractedFolder, Path.GetRelativePath(CudnnFolder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    /// <summary>
    /// Runs whatever "python" resolves to on PATH.
    /// </summary>
    public void InstallTorch() => Install("python", "-m pip install torch --index-url https://download.pytorch.org/whl/cu118");

    private static void Install(string fileName, string arguments)
    {
        // A nonzero exit code throws with the program name and the code in the message. A program
        // that can't be started throws from ProcessRunner before this check is reached.
        var exitCode = ProcessRunner.Run(fileName, arguments).ExitCode;
        if (exitCode != 0)
        {
            throw new InvalidOperationException($"{fileName} exited with code {exitCode}");
        }
    }
}
