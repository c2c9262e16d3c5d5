using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace GarbeRex.NET
{
	internal static class ExtensionKeyCryptor
	{
		public const string CRYPT_KEY = "PLACEHOLDER_EXTENSION_KEY_32CHAR";
		public const string CRYPT_IV = "PLACEHOLDER_IV16";

		//-----------------------------------------------------------------------------
		// 기 능 : 입력된 문자열을 Rijndael 암호화 알고리즘에 의해 암호화 한다
		// 입력값 : 
		// decrypted                            문자열 (읽기전용)
		// Return값 : string                    암호화 된 문자열
		//-----------------------------------------------------------------------------
		public static string Encrypt(string decrypted) 
		{	
			using (MemoryStream ms = new MemoryStream()) 
			{
				using (RijndaelManaged rij = new RijndaelManaged()) 
				{
					using (ICryptoTransform trans = rij.CreateEncryptor(Encoding.ASCII.GetBytes(CRYPT_KEY), Encoding.ASCII.GetBytes(CRYPT_IV)))
					{
						using (CryptoStream cs = new CryptoStream(ms, trans, CryptoStreamMode.Write))
						{
							using (StreamWriter sw = new StreamWriter(cs))
							{
								sw.Write(decrypted);
							}
						}
					}
				}

				return Convert.ToBase64String(ms.ToArray());
			}
		}
        
		//-----------------------------------------------------------------------------
		// 기 능 : 암호화된 문자열을 Rijndael 암호화 알고리즘에 의해 복호화 한다
		// 입력값 : 
		// encrypted                            암호화된 문자열
		// Return값 : string                    복호화 된 문자열
		//-----------------------------------------------------------------------------
		public static string Decrypt(string encrypted)
		{
			using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encrypted))) 
			{
				using (RijndaelManaged rij = new RijndaelManaged()) 
				{
					using (ICryptoTransform trans = rij.CreateDecryptor(Encoding.ASCII.GetBytes(CRYPT_KEY), Encoding.ASCII.GetBytes(CRYPT_IV)))
					{
						using (CryptoStream cs = new CryptoStream(ms, trans, CryptoStreamMode.Read))
						{
							using (StreamReader sr = new StreamReader(cs))
							{
								return sr.ReadToEnd();
							}
						}
					}
				}
			}
		}
	}
}
