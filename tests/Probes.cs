using System.IO;
using System.Linq;
using System.Web;
using GarbeRex.NET;

namespace GarbeRexNETSamples.Tests { }

namespace GarbeRexNET.Tests
{
    /// <summary>
    /// Page code the tests run inside the site's requests (see ProbePage).
    /// </summary>
    public static class Probes
    {
        public static string Describe()
        {
            using (var upload = new GarbeRex.NET.FileUpload())
            {
                return string.Join("|", upload.Collection.FileElements.Select(f => f.Name + ":" + f.FileName + ":" + f.FileLength + ":" + f.IsFiltered + ":" + f.IsEmpty))
                    + "|files=" + upload.FileCount + "|timeout=" + HttpContext.Current.Server.ScriptTimeout
                    + "|text=" + (upload.ContainsStringKey("text") ? upload.GetString("text") : "");
            }
        }

        public static string SaveObfuscated()
        {
            using (var upload = new GarbeRex.NET.FileUpload())
            {
                return upload.GetFileElement("file1").Save(upload.DefaultPath, new ObfuscationOption(true, true, "secret-"));
            }
        }

        /// <summary>
        /// Keeps file1 and leaves file2 to Dispose; answers both temp paths.
        /// </summary>
        public static string KeepOne()
        {
            using (var upload = new GarbeRex.NET.FileUpload())
            {
                upload.GetFileElement("file1").Keep();
                return upload.GetFileElement("file1").TempFilePath + "|" + upload.GetFileElement("file2").TempFilePath;
            }
        }

        /// <summary>
        /// Sends the file named by the query's path with ranges only behind If-Range.
        /// </summary>
        public static string DownloadStrict()
        {
            using (var download = new FileDownload())
            {
                download.Download(HttpContext.Current.Request.QueryString["path"], new DownloadOption { AllowingWeakRange = false });
            }
            return "";
        }

        public static string SaveAssembled()
        {
            using (var upload = new GarbeRex.NET.FileUpload())
            {
                FileElement file = upload.GetSingleFileElement();
                return file.FileName + "|" + file.SaveAs(Path.Combine(upload.DefaultPath, "assembled-" + file.FileName));
            }
        }
    }
}
