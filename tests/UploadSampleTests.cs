using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace GarbeRexNET.Tests
{
    public class UploadSampleTests
    {
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5 };

        static string SavedPath(Reply reply)
        {
            Assert.True(reply.Status == 200, reply.Text);
            return Regex.Match(reply.Text, @"Uploaded Path \(Server\) :(.*?)<br>").Groups[1].Value;
        }

        [Fact]
        public void SaveAsUniqueSavesTheUploadedBytes()
        {
            var site = SiteHost.Start();
            Reply reply = site.Post("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", Part.File("file1", "photo.jpg", Jpeg, "image/jpeg"));
            string path = SavedPath(reply);
            Assert.Equal(Jpeg, File.ReadAllBytes(path));
            Assert.Contains("File Length :9 byte(s)", reply.Text);
        }

        [Fact]
        public void SaveAsSavesUnderTheGivenName()
        {
            var site = SiteHost.Start();
            Reply reply = site.Post("SaveAs/SaveAs_process.aspx?use=gartefen", Part.File("file1", "photo.jpg", Jpeg, "image/jpeg"));
            string path = SavedPath(reply);
            Assert.EndsWith("NewFilename.jpg", path);
            Assert.Equal(Jpeg, File.ReadAllBytes(path));
        }

        [Fact]
        public void WithoutLicenseTheUploadIsRefused()
        {
            var site = SiteHost.Start(licensed: false);
            Reply reply = site.Post("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", Part.File("file1", "photo.jpg", Jpeg));
            Assert.Equal(500, reply.Status);
            Assert.Contains("LICENSE STATE = Fail", reply.Text);
        }
    }
}
