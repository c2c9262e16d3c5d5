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
        /// Uploads through the sample and answers the download link it gives.
        /// </summary>
        static string Upload(SiteHost site, string sample, string name, byte[] content = null)
        {
            Reply reply = site.Post(sample + "/Upload_process.aspx?use=gartefen", Part.File("file1", name, content ?? Content));
            Assert.True(reply.Status == 200, reply.Text);
            return sample + "/" + WebUtility.HtmlDecode(Regex.Match(reply.Text, "href='([^']*)'").Groups[1].Value);
        }

        [Theory]
        [InlineData("Download")]
        [InlineData("DownloadVirtual")]
        public void AnUploadedFileComesBackThroughTheSample(string sample)
        {
            var site = SiteHost.Start();
            string name = "report-" + Guid.NewGuid().ToString("N") + ".jpg";
            Reply reply = site.Get(Upload(site, sample, name));
            Assert.Equal(200, reply.Status);
            Assert.Equal(Content, reply.Body);
            Assert.StartsWith("attachment; filename=\"" + name + "\"", reply.Headers["Content-Disposition"]);
            Assert.StartsWith("application/octet-stream", reply.Headers["Content-Type"]);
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
            string second = Upload(site, "DownloadBlob", "second.bin", other);
            Assert.EndsWith("DownloadBlob.aspx?fileid=1", first);
            Assert.EndsWith("DownloadBlob.aspx?fileid=2", second);

            Reply reply = site.Get(first);
            Assert.Equal(Content, reply.Body);
            Assert.StartsWith("attachment; filename=\"first.jpg\"", reply.Headers["Content-Disposition"]);
            reply = site.Get(second);
            Assert.Equal(other, reply.Body);
            Assert.StartsWith("attachment; filename=\"second.bin\"", reply.Headers["Content-Disposition"]);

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
