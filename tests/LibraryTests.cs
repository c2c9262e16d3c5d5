using System.IO;
using GarbeRex.NET;
using Xunit;

namespace GarbeRexNET.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void SignatureAnalysisTellsAbsenceSameAndDifferent()
        {
            var groups = new FileSignatureGroupList(new FileSignatureLoader().LoadFromResource());
            string png = Path.GetTempFileName(), gif = Path.GetTempFileName();
            File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 });
            File.WriteAllBytes(gif, System.Text.Encoding.ASCII.GetBytes("GIF89a..."));

            Assert.Equal(FileSignatureResult.Same, groups.Analyze(".png", png));
            Assert.Equal(FileSignatureResult.Same, groups.Analyze(".gif", gif));
            Assert.Equal(FileSignatureResult.Different, groups.Analyze(".png", gif));
            Assert.Equal(FileSignatureResult.Absence, groups.Analyze(".doc", png));
        }

        [Fact]
        public void AFileThatIsNoSignatureDataIsRejected()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "NOT SIGNATURE DATA");
            var error = Assert.Throws<GarbeRexException>(() => new FileSignatureLoader().LoadFromFile(file));
            Assert.Contains("is not a signature data file. [File Header Not matched]", error.Message);
        }
    }
}
