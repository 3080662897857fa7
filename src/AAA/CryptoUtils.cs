/*
 * Computes the MD5 of the input's UTF-8 bytes and returns it as 32 uppercase hex digits.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SolviTec.AAA
{
	public class CryptoUtils
	{
		public static string Hash(string input)
		{
			string hash = null;
			var md5 = MD5.Create();
			md5.ComputeHash(Encoding.UTF8.GetBytes(input));
			hash = BitConverter.ToString(md5.Hash).Replace("-", "");
			return hash;
		}
		
	}
}
