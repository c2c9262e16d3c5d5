using System.Threading;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

namespace GarbeRex.NET
{
	/// <summary>
	/// Summary description for PThread.
	/// </summary>
	internal class PThread
	{
		/// <summary>
		/// Never assigned or started in the code here, so the class holds no running thread.
		/// </summary>
		private Thread _Thread;

		internal PThread()
		{
		}
	}
}
