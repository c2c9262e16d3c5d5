using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using GarbeRex.NET;
using GarbeRex.NET.Mvc;
using Xunit;

namespace GarbeRexNET.Tests
{
    /// <summary>
    /// The MVC adapter through the example site (GarbeRexNETMvc/example).
    /// </summary>
    public class MvcTests
    {
        static SiteHost Start()
        {
            return SiteHost.Start(site: "GarbeRexNETMvc/example", virtualDir: "/GarbeRexNETMvcExample");
        }

        [Fact]
        public void TwoFilesUnderOneNameBindInOrderAndAreSaved()
        {
            string first = "one-" + Guid.NewGuid().ToString("N") + ".txt", second = "two-" + Guid.NewGuid().ToString("N") + ".txt";
            Reply reply = Start().Post("Upload/Save?use=gartefen",
                Part.File("files", first, Encoding.ASCII.GetBytes("first")), Part.File("files", second, Encoding.ASCII.GetBytes("second!")));
            Assert.True(reply.Status == 200, reply.Text);
            string[] lines = reply.Text.Trim().Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.StartsWith(first + " 5 ", lines[0]);
            Assert.StartsWith(second + " 7 ", lines[1]);
            Assert.Equal("second!", File.ReadAllText(lines[1].Substring(second.Length + 3).Trim()));
        }

        [Fact]
        public void AnEmptyFileInputBindsAsNull()
        {
            Reply reply = Start().Post("Upload/Save?use=gartefen", Part.File("files", "a.txt", new byte[] { 65 }), Part.File("files", "", new byte[0]));
            string[] lines = reply.Text.Trim().Split('\n');
            Assert.StartsWith("a.txt 1 ", lines[0]);
            Assert.Equal("(no file)", lines[1].Trim());
        }

        [Fact]
        public void UseGartefenRefusesWhatDidNotComeThroughTheModule()
        {
            var site = Start();
            Reply noQuery = site.Post("Upload/Save", Part.File("files", "a.txt", new byte[] { 65 }));
            Assert.Equal(400, noQuery.Status);
            Assert.Contains("if used 'use=gartefen'", noQuery.StatusDescription);
            Reply get = site.Get("Upload/Save?use=gartefen");
            Assert.Equal(400, get.Status);
            Assert.Contains("Please check the http method if 'post'", get.StatusDescription);

            var withoutModule = Start();
            string config = Path.Combine(withoutModule.Dir, "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("<add name=\"FileUploadMonitorModule\"", "<!-- --><remove name=\"FileUploadMonitorModule\" /><!--").Replace("GarbeRex.NET\" />", "GarbeRex.NET\" -->"));
            Reply bypassed = withoutModule.Post("Upload/Save?use=gartefen", Part.File("files", "a.txt", new byte[] { 65 }));
            Assert.Equal(400, bypassed.Status);
            Assert.Contains("is not passing through the MultipartProcessor", bypassed.StatusDescription);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TempFilesGoAfterTheActionUnlessKept(bool remove)
        {
            string temp = Path.GetTempFileName();
            var collection = new MultipartCollection();
            collection.AddElement("files", new FileElement { Name = "files", FileNameWithoutExt = "a", FileExtension = ".txt", FileLength = 4, TempFilePath = temp });
            var context = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null)));
            context.Items["GARBEREXNET_COLLECTION_KEY"] = collection;

            new UseGARTEFENAttribute { WillRemoveWhenExecuted = remove }.OnActionExecuted(
                new ActionExecutedContext { HttpContext = context });
            Assert.Equal(!remove, File.Exists(temp));
        }
    }
}
