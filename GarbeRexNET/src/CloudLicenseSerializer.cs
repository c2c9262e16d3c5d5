using System.IO;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>CloudLicenseSerializer</c> reads and writes the bytes of a license file.
	/// </summary>
	internal class CloudLicenseSerializer : ILicenseSerializer
	{
		public void SerializeToFile(byte[] source, int offset, int count, string filePath)
		{
			using( FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write) )
			{
				stream.Write(source, offset, count);
			}
		}

		public byte[] DeserializeFromFile(string filePath)
		{
			return File.ReadAllBytes(filePath);
		}
	}
}
