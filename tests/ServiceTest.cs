using System.IO.Compression;
using System.Net;
using DotaTimer.Constants;
using Xunit;

// The tests share the folders that PathConstants names and PATH, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotaTimer.Tests;

/// <summary>
/// Clears the launcher's folders before and after each test, and puts a folder for stand-in
/// programs first on PATH.
/// </summary>
public abstract class ServiceTest : IDisposable
{
    private readonly string _path = Environment.GetEnvironmentVariable("PATH");
    protected readonly string StandIns = Path.Combine(Path.GetTempPath(), "launcher-stand-ins-" + Guid.NewGuid());

    protected ServiceTest()
    {
        Clear();
        Directory.CreateDirectory(StandIns);
        Environment.SetEnvironmentVariable("PATH", StandIns + ":" + _path);
    }

    public void Dispose()
    {
        Clear();
        Directory.Delete(StandIns, true);
        Environment.SetEnvironmentVariable("PATH", _path);
    }

    private static void Clear()
    {
        foreach (var folder in new[] { PathConstants.ClientFolder, PathConstants.ServerFolder, PathConstants.LibsFolder, PathConstants.CudnnExtractedFolder })
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    /// <summary>An HttpClient whose handler answers the given URLs with their bodies, and others with 404.</summary>
    protected static HttpClient Serving(Dictionary<string, byte[]> bodies) => new(new ServingHandler(bodies));

    protected static void WriteScript(string path, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    protected static byte[] Zip(Dictionary<string, string> entries)
    {
        using var memory = new MemoryStream();
        using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in entries)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }
        return memory.ToArray();
    }

    private class ServingHandler(Dictionary<string, byte[]> bodies) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(bodies.TryGetValue(request.RequestUri.ToString(), out var body)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
    }
}
