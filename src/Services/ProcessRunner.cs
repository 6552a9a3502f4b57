using System.Diagnostics;

namespace DotaTimer.Services;

/// <summary>
/// Starts a program, waits for it to exit and returns its exit code with what it printed. A program
/// that can't be started throws Win32Exception.
/// </summary>
internal static class ProcessRunner
{
    public static (int ExitCode, string Output) Run(string fileName, string arguments)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments) { RedirectStandardOutput = true };
        using var process = Process.Start(startInfo);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }
}
