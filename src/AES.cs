using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256-CBC with PKCS7 padding. The key is the UTF-8 bytes of a 32-character string; each
/// output starts with its random 16-byte IV. The string forms carry UTF-8 text as Base64.
/// </summary>
public static class AES
{
	public static byte[] AESEncrypt256(byte[] input, int length, string key)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(key);
			byte[] body = aes.EncryptCbc(new ReadOnlySpan<byte>(input, 0, length), aes.IV);
			return [.. aes.IV, .. body];
		}
	}

	public static byte[] AESDecrypt256(byte[] input, int length, string key)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(key);
			return aes.DecryptCbc(new ReadOnlySpan<byte>(input, 16, length - 16), new ReadOnlySpan<byte>(input, 0, 16));
		}
	}

	public static string AESEncrypt256(string input, string key)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(input);
		return Convert.ToBase64String(AESEncrypt256(bytes, bytes.Length, key));
	}

	public static string AESDecrypt256(string input, string key)
	{
		byte[] bytes = Convert.FromBase64String(input);
		return Encoding.UTF8.GetString(AESDecrypt256(bytes, bytes.Length, key));
	}
}
