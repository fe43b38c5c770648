/*
 * Tests two jobs the windows start, the banner download and the encryption key check, through the
 * classes the windows call. For the banner, a local HttpListener answers exactly two requests:
 * JSON for a path ending in .json and a four-byte body for any other. The test waits for that
 * server task, so both requests are known to have been served before the listener stops.
 */
using MAMP.Model;
using MAMP.Utility;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// Jobs that start in a window, tested through the classes the window calls.
    /// </summary>
    public class WindowJobTests
    {
        [Fact]
        public void BannerDataAndItsImageAreDownloadedAsTheControlPanelReadsThem()
        {
            var listener = new HttpListener();
            // The port is drawn from 20000 to 39999. The same prefix is put into the JSON as the
            // image address, so the image request comes back to this listener.
            string prefix = "http://127.0.0.1:" + new System.Random().Next(20000, 40000) + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            var server = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    byte[] body = context.Request.Url.AbsolutePath.EndsWith(".json")
                        ? Encoding.UTF8.GetBytes("{\"en\":{\"current\":{\"imageUrl\":\"" + prefix + "banner.png\",\"actionTop\":\"tour\"}}}")
                        : new byte[] { 137, 80, 78, 71 };
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                // ControlPanel.InitilizeBannerData and ShowBanner.
                var downloader = new FileDownloader();
                BannerData banner = JsonConvert.DeserializeObject<BannerData>(downloader.DownloadAsStringNonThread(prefix + "banner.json"));
                // The actionTop value tour from the JSON must equal
                // Constants.TourWindowTourMAMPPro.
                Assert.Equal(Constants.TourWindowTourMAMPPro, banner.en.current.actionTop);
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, downloader.DoDownloadSynchronous(banner.en.current.imageUrl));
                server.Wait();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void EncryptionKeyMustBe16To32CharactersAndMatch()
        {
            // CloudSetEncryption's two key boxes.
            var box = new ModelEncryptionBox(new MAMPSettings());
            // A 15-character key gives only the minimum error, 33 characters the maximum error,
            // and 16 characters pass. A second key differing in one letter's case is reported as
            // not matching, so the comparison is case-sensitive.
            box.FirstCode = "0123456789abcde";
            Assert.Equal(Properties.Resources.Encryption_Min, box.GetErrors("FirstCode").Cast<string>().Single());
            box.FirstCode = new string('k', 33);
            Assert.Equal(Properties.Resources.Encryption_Max, box.GetErrors("FirstCode").Cast<string>().Single());
            box.FirstCode = "0123456789abcdef";
            box.SecondCode = "0123456789abcdeF";
            Assert.Equal(Properties.Resources.Encryption_Match, box.GetErrors("SecondCode").Cast<string>().Single());
            box.SecondCode = "0123456789abcdef";
            Assert.False(box.HasErrors);
        }
    }
}
