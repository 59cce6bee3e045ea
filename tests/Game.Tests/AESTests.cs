/*
 * Round-trips a string and a byte array through AES with Const.pk.
 */
using Xunit;

public class AESTests
{
	[Fact]
	public void AesRoundTripsTextAndBytes()
	{
		string sealedText = AES.AESEncrypt256("user-key-123", Const.pk);
		Assert.NotEqual("user-key-123", sealedText);
		Assert.Equal("user-key-123", AES.AESDecrypt256(sealedText, Const.pk));
		byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 };
		byte[] buffer = new byte[100];
		byte[] sealedBytes = AES.AESEncrypt256(data, data.Length, Const.pk);
		// Decryption gets a zero-padded 100-byte buffer and must keep to the length it is given.
		sealedBytes.CopyTo(buffer, 0);
		Assert.Equal(data, AES.AESDecrypt256(buffer, sealedBytes.Length, Const.pk));
	}
}
