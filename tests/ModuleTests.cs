using System;
using System.IO;
using System.Linq;
using System.Text;
using GarbeRex.NET;
using Xunit;

namespace GarbeRexNET.Tests
{
    /// <summary>
    /// The FileUploadMonitorModule's settings, filters, signature check and extension mode, through
    /// the samples site with its settings rewritten.
    /// </summary>
    public class ModuleTests
    {
        const string Temp = "tempPath=\"C:/Temp/GarbeRexTemp\" defaultPath=\"C:/Temp\" ";
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5 };
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 };

        static Reply Describe(string settings, params Part[] parts)
        {
            return SiteHost.Start(Temp + settings).Post("Probe.aspx?use=gartefen&probe=Describe", parts);
        }

        [Fact]
        public void SettingsReachTheRequest()
        {
            Reply reply = Describe("uploadTimeout=\"120\" encoding=\"28591\"",
                Part.File("file1", "a.jpg", Jpeg), new Part { Name = "text", Content = Encoding.GetEncoding(28591).GetBytes("café") });
            Assert.Equal("file1:a.jpg:9:False:False|files=1|timeout=120|text=café", reply.Text);
        }

        [Fact]
        public void ABadSettingValueStopsTheModuleWithItsOwnMessage()
        {
            Reply reply = Describe("uploadTimeout=\"soon\"", Part.File("file1", "a.jpg", Jpeg));
            Assert.Equal(500, reply.Status);
            Assert.Contains("The uploadTimeout should be a value of Int32 great than or equal to 60.", reply.Text);
        }

        [Fact]
        public void FiltersFailTheRequestOrFlushTheFile()
        {
            Reply refused = Describe("whiteExtensions=\"jpg\"", Part.File("file1", "tool.exe", Jpeg));
            Assert.Equal(500, refused.Status);
            Assert.Contains("The extension name of file(tool.exe) is unallowable", refused.Text);

            Reply flushed = Describe("whiteExtensions=\"jpg, gif\" filterAction=\"flushing\"", Part.File("file1", "tool.exe", Jpeg), Part.File("file2", "b.gif", Jpeg));
            Assert.StartsWith("file1:tool.exe:0:True:False|file2:b.gif:9:False:False|files=2", flushed.Text);

            Reply compact = Describe("whiteExtensions=\"jpg\" filterAction=\"flushing\" compact=\"true\"", Part.File("file1", "tool.exe", Jpeg));
            Assert.Contains("|files=0|", compact.Text);

            Reply tooLarge = Describe("maxFileLength=\"4\"", Part.File("file1", "a.jpg", Jpeg));
            Assert.Equal(500, tooLarge.Status);
            Assert.Contains("The file(a.jpg) size exceeds over the limit(4).", tooLarge.Text);

            Reply overTotal = Describe("maxTotalLength=\"12\" filterAction=\"flushing\"", Part.File("file1", "a.jpg", Jpeg), Part.File("file2", "b.jpg", Jpeg));
            Assert.StartsWith("file1:a.jpg:9:False:False|file2:b.jpg:0:True:False", overTotal.Text);
        }

        [Fact]
        public void TheSignatureCheckComparesTheFileWithItsExtension()
        {
            const string Same = "methodFileSignatureChecking=\"absenceOrSame\" ";
            Assert.StartsWith("file1:a.jpg:9:False", Describe(Same, Part.File("file1", "a.jpg", Jpeg)).Text);
            Assert.StartsWith("file1:a.xyz:9:False", Describe(Same, Part.File("file1", "a.xyz", Jpeg)).Text);

            Reply different = Describe(Same, Part.File("file1", "a.jpg", Png));
            Assert.Equal(500, different.Status);
            Assert.Contains("The file[a.jpg] is not same to the .JPG format.", different.Text);
            Assert.StartsWith("file1:a.jpg:0:True", Describe(Same + "filterAction=\"flushing\"", Part.File("file1", "a.jpg", Png)).Text);

            Reply absent = Describe("methodFileSignatureChecking=\"absenceNotAllow\"", Part.File("file1", "a.xyz", Jpeg));
            Assert.Equal(500, absent.Status);
            Assert.Contains("The extension name of the file[a.xyz] is not in the file signature data.", absent.Text);
        }

        [Fact]
        public void SignatureDataCanComeFromAFile()
        {
            // One segment: ".xyz" begins with "XYZ".
            byte[] segment = { 4, (byte)'.', (byte)'x', (byte)'y', (byte)'z', 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 3, (byte)'X', (byte)'Y', (byte)'Z' };
            byte[] data = Encoding.ASCII.GetBytes("DEXTFSIGDATA").Concat(new byte[] { 1, 0, 0, 0, (byte)'E', (byte)'S', 0, (byte)(segment.Length + 4) }).Concat(segment).ToArray();
            var site = SiteHost.Start(Temp + "methodFileSignatureChecking=\"absenceNotAllow\" signatureDataFilePath=\"~/custom.dxfs\"");
            // The module loads it on the first request.
            File.WriteAllBytes(Path.Combine(site.Dir, "custom.dxfs"), data);

            Assert.StartsWith("file1:a.xyz:3:False", site.Post("Probe.aspx?use=gartefen&probe=Describe", Part.File("file1", "a.xyz", Encoding.ASCII.GetBytes("XYZ"))).Text);
            Assert.Contains("is not same to the .XYZ format", site.Post("Probe.aspx?use=gartefen&probe=Describe", Part.File("file1", "a.xyz", Jpeg)).Text);
            Assert.Contains("is not in the file signature data", site.Post("Probe.aspx?use=gartefen&probe=Describe", Part.File("file1", "a.jpg", Jpeg)).Text);
        }

        [Fact]
        public void ExtensionModeAssemblesAFileFromChunks()
        {
            var site = SiteHost.Start();
            string name = "big-" + Guid.NewGuid().ToString("N") + ".bin";
            string declare = "name=" + name + "\nlocal=C:\\big.bin\nsize=10\nmodified=20260101";

            string prepared = site.Post("Probe.aspx?use=gartefen&probe=Describe", Part.Field("GARTEFEN_EXTENSION_ACTION", "type=preparing\n" + declare)).Text;
            Assert.Matches("^key=.+;size=0$", prepared);
            string key = prepared.Substring(4, prepared.LastIndexOf(";size=") - 4);

            string attached = site.Post("Probe.aspx?use=gartefen&probe=Describe",
                Part.Field("GARTEFEN_EXTENSION_ACTION", "type=attaching\nkey=" + key + "\n" + declare), Part.File("file1", name, new byte[] { 1, 2, 3, 4, 5 })).Text;
            Assert.Equal("key=" + key + ";size=5", attached);

            string done = site.Post("Probe.aspx?use=gartefen&probe=SaveAssembled",
                Part.Field("GARTEFEN_EXTENSION_ACTION", "type=attaching\nkey=" + key + "\n" + declare), Part.File("file1", name, new byte[] { 6, 7, 8, 9, 10 })).Text;
            string[] result = done.Split('|');
            Assert.Equal(name, result[0]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, File.ReadAllBytes(result[1]));
            Assert.False(File.Exists(ExtensionKeyCryptor.Decrypt(key)));
        }

        [Fact]
        public void AttachingWithAnUnknownKeyFails()
        {
            var site = SiteHost.Start();
            string key = ExtensionKeyCryptor.Encrypt(Path.GetFullPath("C:/Temp/GarbeRexTemp/GARTEFEN-unknown.tmp.EXTENSION"));
            Reply reply = site.Post("Probe.aspx?use=gartefen&probe=Describe",
                Part.Field("GARTEFEN_EXTENSION_ACTION", "type=attaching\nkey=" + key + "\nname=a.bin\nlocal=a.bin\nsize=10\nmodified=1"), Part.File("file1", "a.bin", Jpeg));
            Assert.Equal(500, reply.Status);
            Assert.Contains("of the extension mode does not exist.", reply.Text);
        }
    }

    public class TempCleanerTests
    {
        [Fact]
        public void TheCleanerRemovesOldTempFilesAfterTheFirstUpload()
        {
            string dir = "C:/Temp/Cleaner-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir);
            string oldTemp = Path.Combine(dir, "GARTEFEN-old.tmp"), oldMeta = oldTemp + ".EXTENSION", fresh = Path.Combine(dir, "GARTEFEN-fresh.tmp"), other = Path.Combine(dir, "keep.tmp");
            foreach (string file in new[] { oldTemp, oldMeta, fresh, other })
                File.WriteAllText(file, "x");
            foreach (string file in new[] { oldTemp, oldMeta, other })
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddHours(-2));

            var site = SiteHost.Start("tempPath=\"" + dir + "\" enableCleaner=\"true\" cleanerIntervalTime=\"60000\" timeAgoForCleaning=\"1\"");
            site.Post("Probe.aspx?use=gartefen&probe=Describe", Part.File("file1", "a.jpg", new byte[] { 1 }));
            Assert.True(File.Exists(oldTemp));
            System.Threading.Thread.Sleep(65000);

            Assert.False(File.Exists(oldTemp));
            Assert.False(File.Exists(oldMeta));
            Assert.True(File.Exists(fresh));
            Assert.True(File.Exists(other));
        }
    }
}
