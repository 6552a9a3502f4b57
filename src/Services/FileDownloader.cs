using System;
using System.IO;
using System.Net.Http;

namespace DotaTimer.Services;

internal static class FileDownloader
{
    /// <summary>
    /// Writes the body to the file as it arrives and reports the percent done when the response
    /// gives its length. A response that is not a success throws.
    /// </summary>
    public static void Download(HttpClient httpClient, string url, string path, Action<double?> progressChanged)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var response = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
        response.EnsureSuccessStatusCode();
        var length = response.Content.Headers.ContentLength;
        using var body = response.Content.ReadAsStream();
        using var file = File.Create(path);
        var buffer = new byte[81920];
        long received = 0;
        int read;
        while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
        {
            file.Write(buffer, 0, read);
            received += read;
            if (length > 0)
            {
                progressChanged?.Invoke(received * 100.0 / length);
            }
        }
    }
}
