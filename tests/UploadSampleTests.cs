using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace GarbeRexNET.Tests
{
    public class UploadSampleTests
    {
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5 };
        // A JPEG that decodes: RestrictFileTypes checks what the file is.
        static readonly byte[] Photo = Encode(new Bitmap(4, 4));

        static byte[] Encode(Bitmap bitmap)
        {
            using (bitmap)
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        static string SavedPath(Reply reply)
        {
            Assert.True(reply.Status == 200, reply.Text);
            return WebUtility.HtmlDecode(Regex.Match(reply.Text, @"Uploaded Path \(Server\) :(.*?)<br>").Groups[1].Value);
        }

        static string UniqueName()
        {
            return "photo-" + Guid.NewGuid().ToString("N") + ".jpg";
        }

        [Theory]
        [InlineData("SaveAs/SaveAs_process.aspx?use=gartefen", "NewFilename.jpg")]
        [InlineData("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", null)]
        [InlineData("SaveAsUserUnique/SaveAsUserUnique_process.aspx?use=gartefen", "NewFilename")]
        [InlineData("LimitSize/LimitSize_process.aspx?use=gartefen", null)]
        [InlineData("LimitTimeout/LimitTimeout_process.aspx?use=gartefen", null)]
        [InlineData("RestrictFileTypes/RestrictFileTypes_process.aspx?use=gartefen", null)]
        [InlineData("OnePageUpload/OnePageUpload_page.aspx?use=gartefen&ProgressID=1", null)]
        [InlineData("ProgressBar/Progress/Progress_Process.aspx?use=gartefen&ProgressID=1", null)]
        [InlineData("ProgressBar/NewProgress/NewProgress_Process.aspx?use=gartefen&ProgressID=1", null)]
        [InlineData("ProgressWithBanner/ProgressWithBanner_process.aspx?use=gartefen&ProgressID=1", null)]
        public void EachUploadSampleSavesTheUploadedBytes(string page, string savedName)
        {
            var site = SiteHost.Start();
            string name = "Q&A-" + UniqueName();
            Reply reply = site.Post(page, Part.File("file1", name, Photo, "image/jpeg"));
            Assert.Contains("(Client) :" + WebUtility.HtmlEncode(name) + "<br>", reply.Text);
            string path = SavedPath(reply);
            Assert.Contains(savedName ?? name, Path.GetFileName(path));
            Assert.Equal(Photo, File.ReadAllBytes(path));
        }

        [Fact]
        public void SaveAsUniqueKeepsTheFirstFileAndNamesTheSecondAnew()
        {
            var site = SiteHost.Start();
            string name = UniqueName();
            string first = SavedPath(site.Post("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", Part.File("file1", name, Jpeg)));
            string second = SavedPath(site.Post("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", Part.File("file1", name, new byte[] { 7 })));
            Assert.NotEqual(first, second);
            Assert.Equal(Jpeg, File.ReadAllBytes(first));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(second));
        }

        [Fact]
        public void SamplesAbortWhatTheirRulesForbid()
        {
            var site = SiteHost.Start();
            Reply large = site.Post("LimitSize/LimitSize_process.aspx?use=gartefen", Part.File("file1", UniqueName(), new byte[1024 * 1024 + 1]));
            Assert.Contains("Sorry !! File size is too large", large.Text);
            Reply text = site.Post("RestrictFileTypes/RestrictFileTypes_process.aspx?use=gartefen", Part.File("file1", "notes.txt", Jpeg, "text/plain"));
            Assert.Contains("You can upload only .JPG or .GIF file", text.Text);
            Reply declared = site.Post("RestrictFileTypes/RestrictFileTypes_process.aspx?use=gartefen", Part.File("file1", "notes.jpg", Jpeg, "image/jpeg"));
            Assert.Contains("You can upload only .JPG or .GIF file", declared.Text);
        }

        [Fact]
        public void DeleteAllSavedFilesRemovesTheSavedFileAfterTheError()
        {
            var site = SiteHost.Start();
            string name = UniqueName();
            Reply reply = site.Post("DeleteAllSavedFiles/DeleteAllSavedFiles_process.aspx?use=gartefen", Part.File("file1", name, Jpeg));
            Assert.Contains("Error Test!!!", reply.Text);
            Assert.False(File.Exists("C:/Temp/" + name));
        }

        [Fact]
        public void WithoutLicenseTheUploadIsRefused()
        {
            var site = SiteHost.Start(licensed: false);
            Reply reply = site.Post("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", Part.File("file1", "photo.jpg", Jpeg));
            Assert.Equal(500, reply.Status);
            Assert.Contains("LICENSE STATE = Fail", reply.Text);
            Assert.Contains("authkey .../&gt; or &lt;garberex.net&gt;&lt;settings licenseFile .../&gt; not found.", reply.Text);
        }

        [Fact]
        public void AnAuthKeyThatDoesNotDecodeIsRefused()
        {
            var site = SiteHost.Start("tempPath=\"C:/Temp/GarbeRexTemp\" authkey=\"NOT-A-KEY\"", licensed: false);
            Reply reply = site.Post("SaveAsUnique/SaveAsUnique_process.aspx?use=gartefen", Part.File("file1", "photo.jpg", Jpeg));
            Assert.Equal(500, reply.Status);
            Assert.Contains("Decrypting the authkey was failed.", reply.Text);
        }

        [Fact]
        public void SavingWithObfuscationHidesTheClientName()
        {
            var site = SiteHost.Start();
            Reply reply = site.Post("Probe.aspx?use=gartefen&probe=SaveObfuscated", Part.File("file1", "secret plan.jpg", Jpeg));
            string name = Path.GetFileName(reply.Text);
            Assert.Matches("^secret-[0-9a-f]{32}\\.jpg$", name);
            Assert.Equal(Jpeg, File.ReadAllBytes(reply.Text));
        }

        [Fact]
        public void DisposeDeletesTheTempFilesButNotAKeptOne()
        {
            var site = SiteHost.Start();
            string[] temps = site.Post("Probe.aspx?use=gartefen&probe=KeepOne", Part.File("file1", "a.jpg", Jpeg), Part.File("file2", "b.jpg", Jpeg)).Text.Split('|');
            Assert.True(File.Exists(temps[0]));
            Assert.False(File.Exists(temps[1]));
        }

        [Fact]
        public void AnEmptyFileInputStaysInTheCollectionAsEmpty()
        {
            var site = SiteHost.Start();
            Reply reply = site.Post("Probe.aspx?use=gartefen&probe=Describe", Part.File("file1", "a.jpg", Jpeg), Part.File("file2", "", new byte[0]), Part.Field("text", "hello"));
            Assert.Equal("file1:a.jpg:9:False:False|file2::-1:False:True|files=2|timeout=3600|text=hello", reply.Text);
        }
    }
}
