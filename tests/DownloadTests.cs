using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace GarbeRexNET.Tests
{
    public class DownloadTests
    {
        static readonly byte[] Content = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5 };

        /// <summary>
        /// Uploads through the sample, checks that it shows the client's name as text, and answers
        /// the download link it gives.
        /// </summary>
        static string Upload(SiteHost site, string sample, string name, byte[] content = null)
        {
            Reply reply = site.Post(sample + "/Upload_process.aspx?use=gartefen", Part.File("file1", name, content ?? Content));
            Assert.True(reply.Status == 200, reply.Text);
            Assert.Equal(WebUtility.HtmlEncode(name), Regex.Match(reply.Text, @"\(Client\) ?: ?(.*?)<br>").Groups[1].Value);
            return sample + "/" + WebUtility.HtmlDecode(Regex.Match(reply.Text, "href='([^']*)'").Groups[1].Value);
        }

        [Theory]
        [InlineData("Download")]
        [InlineData("DownloadVirtual")]
        public void AnUploadedFileComesBackThroughTheSample(string sample)
        {
            var site = SiteHost.Start();
            string name = "Q&A-" + Guid.NewGuid().ToString("N") + ".jpg";
            string link = Upload(site, sample, name);
            Reply reply = site.Get(link);
            Assert.Equal(200, reply.Status);
            Assert.Equal(Content, reply.Body);
            Assert.StartsWith("attachment; filename=\"" + HttpUtility.UrlEncode(name) + "\"", reply.Headers["Content-Disposition"]);
            Assert.StartsWith("application/octet-stream", reply.Headers["Content-Type"]);

            // A file of the same name in another folder is not what the link's page sends.
            string other = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(other));
            File.WriteAllText(other, "elsewhere");
            Assert.Equal(Content, site.Get(Regex.Replace(link, "filepath=[^&]*", "filepath=" + Uri.EscapeDataString(other))).Body);
        }

        [Fact]
        public void ARangeIsServedPartiallyAndHeadSendsNoBody()
        {
            var site = SiteHost.Start();
            string link = Upload(site, "Download", "range-" + Guid.NewGuid().ToString("N") + ".bin");

            Reply part = site.Get(link, "Range: bytes=2-5");
            Assert.Equal(206, part.Status);
            Assert.Equal("bytes 2-5/9", part.Headers["Content-Range"]);
            Assert.Equal(new byte[] { 0xFF, 0xE0, 1, 2 }, part.Body);

            Reply head = site.Head(link);
            Assert.Equal(200, head.Status);
            Assert.Equal("9", head.Headers["Content-Length"]);
            Assert.Empty(head.Body);

            Reply longer = site.Get(link, "Range: bytes=-2000");
            Assert.Equal(206, longer.Status);
            Assert.Equal("bytes 0-8/9", longer.Headers["Content-Range"]);
            Assert.Equal(Content, longer.Body);
        }

        [Fact]
        public void TheLastModifiedDateServesAsValidator()
        {
            var site = SiteHost.Start();
            string link = Upload(site, "Download", "dated-" + Guid.NewGuid().ToString("N") + ".bin");
            string lastModified = site.Get(link).Headers["Last-Modified"];
            Assert.Equal(304, site.Get(link, "If-Modified-Since: " + lastModified).Status);

            // A resumed download whose If-Range is that date gets the range it asks for.
            string path = HttpUtility.ParseQueryString(link.Substring(link.IndexOf('?') + 1))["filepath"];
            Reply part = site.Get("Probe.aspx?probe=DownloadStrict&path=" + Uri.EscapeDataString(path), "Range: bytes=2-5", "If-Range: " + lastModified);
            Assert.Equal(206, part.Status);
            Assert.Equal(new byte[] { 0xFF, 0xE0, 1, 2 }, part.Body);
        }

        [Fact]
        public void AMissingFileFailsWithTheProductsError()
        {
            var site = SiteHost.Start();
            Reply reply = site.Get("Download/download.aspx?filepath=C%3A%2FTemp%2Fno-such-file.bin&filename=x.bin");
            Assert.Equal(500, reply.Status);
            Assert.Contains("[DEXTNET.FileDownload.Download] The target file(", reply.Text);
            Assert.Contains("no-such-file.bin) does not exist.", reply.Text);
        }

        [Fact]
        public void TheBlobSampleStoresEachFileAsARowAndSendsItBack()
        {
            // The sample's database, where it names it (C:\Program Files\...), fresh from stubs/.
            string db = "C:/Program Files/Pridano/GarbeRex.NET Professional/NET1/Samples";
            Directory.CreateDirectory(db);
            File.Copy(Path.Combine(SiteHost.Root, "stubs/GARBEREX.mdb"), Path.Combine(db, "GARBEREX.mdb"), true);
            var site = SiteHost.Start();
            byte[] other = { 7, 6, 5 };
            string first = Upload(site, "DownloadBlob", "first.jpg");
            string second = Upload(site, "DownloadBlob", "R&D.bin", other);
            Assert.EndsWith("DownloadBlob.aspx?fileid=1", first);
            Assert.EndsWith("DownloadBlob.aspx?fileid=2", second);

            Reply reply = site.Get(first);
            Assert.Equal(Content, reply.Body);
            Assert.StartsWith("attachment; filename=\"first.jpg\"", reply.Headers["Content-Disposition"]);
            reply = site.Get(second);
            Assert.Equal(other, reply.Body);
            Assert.StartsWith("attachment; filename=\"R%26D.bin\"", reply.Headers["Content-Disposition"]);

            Reply empty = site.Post("DownloadBlob/Upload_process.aspx?use=gartefen", Part.File("file1", "", new byte[0]));
            Assert.Equal("Upload File is Not Specified.", empty.Text);
        }

        [Fact]
        public void WithoutLicenseTheDownloadIsRefused()
        {
            var site = SiteHost.Start(licensed: false);
            Reply reply = site.Get("Download/download.aspx?filepath=C%3A%2FTemp%2Fx.bin&filename=x.bin");
            Assert.Equal(500, reply.Status);
            Assert.Contains("LICENSE STATE = Fail", reply.Text);
        }
    }
}
