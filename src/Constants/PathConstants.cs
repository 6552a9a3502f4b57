/*
 * Builds the folder and file paths for the launcher, client, server and installer downloads, all
 * but one rooted at the application's base directory.
 */
using System;
using System.IO;

namespace DotaTimer.Constants
{
    public static class PathConstants
    {
        /// <summary>
        /// Properties written with =&gt; are recomputed on each read, so they reflect the base
        /// directory at the moment of access.
        /// </summary>
        public static string LauncherFolder => AppDomain.CurrentDomain.BaseDirectory;
        public static string ClientFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Client");
        public static string ClientExePath => Path.Combine(ClientFolder, ClientExeFileName);
        public static string ClientExeFileName => "DotaTimer.Client.exe";
        public static string ServerFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server");
        public static string ServerExePath => Path.Combine(ServerFolder, ServerExeFileName);
        public static string ServerExeFileName => "DotaTimer.LocalServer.exe";
        public static string LibsFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libs");
        public static string PythonInstallerFileName => "python-3.12.4-amd64.exe";
        public static string CudaInstallerFileName => "cuda_11.8.0_522.06_windows.exe";
        public static string CudnnInstallerFileName => "cudnn-windows-x86_64-8.9.7.29_cuda11-archive.zip";
        public static string PythonInstallerPath => Path.Combine(LibsFolder, PythonInstallerFileName);
        public static string CudaInstallerPath => Path.Combine(LibsFolder, CudaInstallerFileName);
        public static string CudnnInstallerPath => Path.Combine(LibsFolder, CudnnInstallerFileName);
        /// <summary>
        /// Unlike the other paths, this is a fixed absolute path outside the base directory.
        /// </summary>
        public static string CudnnExtractedFolder => @"C:\Program Files\NVIDIA GPU Computing Toolkit\CUDA\v11.8";
        /// <summary>
        /// These three are static fields, not properties, so each is computed once when the class
        /// is first initialized rather than on each read.
        /// </summary>
        public static string LauncherPath = Path.Combine(LauncherFolder, "DotaTimer.exe");
        public static string ClientZipPath = Path.Combine(ClientFolder, "Client.zip");
        public static string ServerZipPath = Path.Combine(ServerFolder, "Server.zip");
    }
}
