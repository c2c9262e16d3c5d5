/*
 * Contract to write a byte range to a file and read a file's bytes back.
 */
using System.Xml.Serialization;

namespace GarbeRex.NET {
    // XML 직렬화를 위한 간소화 인터페이스.
    internal interface ILicenseSerializer {
        void SerializeToFile(byte[] source, int offset, int count, string filePath);
        byte[] DeserializeFromFile(string filePath);
    }
}
