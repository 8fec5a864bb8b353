/*
 * Derives new Guids from existing ones by bytewise XOR, by reversing the 16-byte layout, or by
 * hashing the text form with MD5, whose 16-byte digest exactly fills a Guid.
 */
namespace Demands;

public static class GuidExtensions
{
	const int ByteCount = 16;

	public static Guid Xor(this Guid guid1, Guid guid2)
	{
		byte[] bytes = new byte[ByteCount];

		var bytes1 = guid1.ToByteArray();
		var bytes2 = guid2.ToByteArray();

		for (int i = 0; i < ByteCount; i++)
		{
			bytes[i] = (byte)(bytes1[i] ^ bytes2[i]);
		}

		return new Guid(bytes);
	}

	public static Guid Reverse(this Guid guid) =>
		new(guid.ToByteArray().Reverse().ToArray());

	public static Guid ToMD5Guid(this Guid self)
	{
		using var md5 = System.Security.Cryptography.MD5.Create();
		return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(self.ToString())));
	}
}
