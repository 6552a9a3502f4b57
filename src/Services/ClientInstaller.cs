/*
 * Downloads the client or server zip to its fixed path and extracts it into the matching folder,
 * overwriting files already there. Only the server download reports progress, through its event;
 * the client download passes no callback.
 */
using DotaTimer.Constants;
using System;
using System.IO.Compression;
using System.Net.Http;

namespace DotaTimer.Services;

public class ClientInstaller
{
    private readonly HttpClient _httpClient;

    public event Action<double?> ServerDownloadProgressChanged;

    public ClientInstaller(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public void InstallClient() => Install(UrlConstants.ClientDownloadUrl, PathConstants.ClientZipPath, PathConstants.ClientFolder, null);

    /// <summary>
    /// The event's handlers are read when this call is made, so handlers must be added before
    /// InstallServer is called.
    /// </summary>
    public void InstallServer() => Install(UrlConstants.ServerDownloadUrl, PathConstants.ServerZipPath, PathConstants.ServerFolder, ServerDownloadProgressChanged);

    private void Install(string url, string zipPath, string folder, Action<double?> progressChanged)
    {
        FileDownloader.Download(_httpClient, url, zipPath, progressChanged);
        // The true flag overwrites files with the same names; files the archive doesn't hold stay
        // in the folder.
        ZipFile.ExtractToDirectory(zipPath, folder, true);
    }
}
