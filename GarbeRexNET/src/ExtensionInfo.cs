using System;
using System.IO;
using System.Text;
using System.Xml;

namespace GarbeRex.NET
{
    /// <summary>
    /// <c>ExtensionInfo</c> object holds informations for binary extention.
    /// </summary>
    internal class ExtensionInfo
    {
        /// <summary>
        /// Key informations for managing file transfer
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Local File Path
        /// </summary>
        public string LocalFilePath { get; set; }
        /// <summary>
        /// Remote File Path
        /// </summary>
        public string RemotePath { get; set; }
        /// <summary>
        /// File Name
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// Remote File Size
        /// </summary>
        public long FileSize { get; set; } = -1;
        /// <summary>
        /// Local File Modified Time
        /// </summary>
        public string Modified { get; set; }
        /// <summary>
        /// Is Finished Upload or Download
        /// </summary>
        public bool IsDone
        {
            get { return this.FileSize >= 0 && this.FileSize == this.LocalFileSize; }
        }
        /// <summary>
        /// Local File Size
        /// </summary>
        public long LocalFileSize { get; set; } = -1;
        /// <summary>
        /// Action Type
        /// </summary>
        public ExtensionActionType Action { get; set; }
        /// <summary>
        /// Local Meta File Path
        /// </summary>
        public string MetaFilePath { get; set; }
        /// <summary>
        /// <c>ExtensionInfo</c> is a default constructor.
        /// </summary>
        public ExtensionInfo()
        {
        }
        /// <summary>
        /// <c>DeserializeFromMetaFile</c> deserialize metafile.
        /// </summary>
        /// <param name="path">A filepath</param>
        /// <returns>ExtensionInfo</returns>
        public static ExtensionInfo DeserializeFromMetaFile(string path)
        {
            string xml = null;

            using (StreamReader reader = new StreamReader(path, Encoding.UTF8, true))
            {
                xml = reader.ReadToEnd();
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            ExtensionInfo info = new ExtensionInfo();
            XmlNode node = null;

            info.MetaFilePath = path;

            node = doc.SelectSingleNode("garberexnet-file/file-name");
            info.Filename = node.InnerText;
            node = doc.SelectSingleNode("garberexnet-file/file-size");
            info.FileSize = Convert.ToInt64(node.InnerText);
            node = doc.SelectSingleNode("garberexnet-file/file-modified");
            info.Modified = node.InnerText;
            node = doc.SelectSingleNode("garberexnet-file/remote-file-path");
            info.RemotePath = node.InnerText;
            node = doc.SelectSingleNode("garberexnet-file/local-file-path");
            info.LocalFilePath = node.InnerText;
            node = doc.SelectSingleNode("garberexnet-file/local-file-size");
            info.LocalFileSize = Convert.ToInt64(node.InnerText);

            return info;
        }
        /// <summary>
        /// <c>SerializeToMetaFile</c> serializes to metafile.
        /// </summary>
        public static void SerializeToMetaFile(ExtensionInfo info)
        {
            using (StreamWriter writer = new StreamWriter(info.MetaFilePath, false, System.Text.Encoding.UTF8))
            {
                writer.Write(info.ToXmlString());
            }
        }
        /// <summary>
        /// <c>ToResponseStringForExtension</c> make a string for extension response.
        /// </summary>
        /// <returns>string</returns>
        public string ToResponseStringForExtension()
        {
            return String.Format("key={0};size={1}", this.Key, this.LocalFileSize);
        }
        /// <summary>
        /// <c>ToXmlString</c> makes an XML string for the meta file.
        /// </summary>
        /// <returns>string</returns>
        public string ToXmlString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            builder.Append("<garberexnet-file>");
            builder.Append(String.Format("<file-name><![CDATA[{0}]]></file-name>", this.Filename));
            builder.Append(String.Format("<file-size><![CDATA[{0}]]></file-size>", this.FileSize));
            builder.Append(String.Format("<file-modified><![CDATA[{0}]]></file-modified>", this.Modified));
            builder.Append(String.Format("<remote-file-path><![CDATA[{0}]]></remote-file-path>", this.RemotePath));
            builder.Append(String.Format("<local-file-path><![CDATA[{0}]]></local-file-path>", this.LocalFilePath));
            builder.Append(String.Format("<local-file-size><![CDATA[{0}]]></local-file-size>", this.LocalFileSize));
            builder.Append("</garberexnet-file>");

            return builder.ToString();
        }
    }
}
