/*
 * Holds the fixed web addresses used to send support requests, download the client, server and
 * installer packages, and query versions.
 */
namespace DotaTimer.Constants
{
    public class UrlConstants
    {
        public const string SendSupportRequestUrl = "https://api.timer-service.example/support";
        /// <summary>
        /// The file name at the end of each download URL matches the local file name used for it in
        /// PathConstants.
        /// </summary>
        public const string ClientDownloadUrl = "https://download.timer-service.example/Client.zip";
        public const string ServerDownloadUrl = "https://download.timer-service.example/Server.zip";
        public const string PythonDownloadUrl = "https://download.timer-service.example/python-3.12.4-amd64.exe";
        public const string CudaDownloadUrl = "https://download.timer-service.example/cuda_11.8.0_522.06_windows.exe";
        public const string CudnnDownloadUrl = "https://download.timer-service.example/cudnn-windows-x86_64-8.9.7.29_cuda11-archive.zip";
        /// <summary>
        /// The three version URLs share one endpoint and differ only in the object query value.
        /// </summary>
        public const string ClientVersionUrl = "https://api.timer-service.example/version?object=client";
        public const string ServerVersionUrl = "https://api.timer-service.example/version?object=server";
        public const string LauncherVersionUrl = "https://api.timer-service.example/version?object=launcher";
    }
}
