using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using GarbeRex.NET.Mvc;

namespace GarbeRexNETMvcExample
{
    public class UploadController : Controller
    {
        public ActionResult Index()
        {
            return Content("<html><body><form method=\"post\" enctype=\"multipart/form-data\" action=\"" + Url.Action("Save") + "?use=gartefen\">"
                + "<input type=\"file\" name=\"files\" /><input type=\"file\" name=\"files\" /><input type=\"submit\" value=\"Upload\" />"
                + "</form></body></html>", "text/html");
        }

        /// <summary>
        /// Saves the posted files to App_Data/uploads and reports each: name, length and saved path.
        /// </summary>
        [UseGARTEFEN]
        public ActionResult Save(HttpPostedFileBase[] files)
        {
            var report = new StringBuilder();
            string folder = Server.MapPath("~/App_Data/uploads");
            Directory.CreateDirectory(folder);
            foreach (HttpPostedFileBase file in files ?? new HttpPostedFileBase[0])
            {
                if (file == null)
                {
                    report.AppendLine("(no file)");
                    continue;
                }
                string path = Path.Combine(folder, Path.GetFileName(file.FileName));
                using (Stream input = file.InputStream)
                using (Stream output = System.IO.File.Create(path))
                {
                    input.CopyTo(output);
                }
                report.AppendLine(file.FileName + " " + file.ContentLength + " " + path);
            }
            return Content(report.ToString(), "text/plain");
        }
    }
}
