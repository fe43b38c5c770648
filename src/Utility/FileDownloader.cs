using System.Net.Http;

namespace MAMP.Utility
{
    /// <summary>
    /// Downloads the banner data and its image from the vendor site.
    /// </summary>
    public class FileDownloader
    {
        private static readonly HttpClient client = new HttpClient();

        public string DownloadAsStringNonThread(string url)
        {
            return client.GetStringAsync(url).GetAwaiter().GetResult();
        }

        public byte[] DoDownloadSynchronous(string url)
        {
            return client.GetByteArrayAsync(url).GetAwaiter().GetResult();
        }
    }
}
