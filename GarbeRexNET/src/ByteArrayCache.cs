/*
 * Declares an internal class containing only an empty internal constructor.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace GarbeRex.NET
{
	internal class ByteArrayCache : System.Object
	{
		internal ByteArrayCache()
		{
		}
	}
}
