using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 hashing, hex output and RC4 en-/decryption in place.
/// </summary>
public static class CryptoUtilities
{
	/// <summary>
	/// MD5 of the UTF-8 text as lowercase hex.
	/// </summary>
	public static string gc_md5(string text)
	{
		return hexify_bytes(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
	}

	/// <summary>
	/// Uppercase hex, two digits a byte.
	/// </summary>
	public static string hexify_bytes(byte[] bytes)
	{
		StringBuilder builder = new StringBuilder(bytes.Length * 2);
		for (int i = 0; i < bytes.Length; ++i)
		{
			builder.Append(bytes[i].ToString("X2"));
		}
		return builder.ToString();
	}

	public static bool gc_rc4_byte_encrypt(byte[] data, string key)
	{
		return rc4(data, key);
	}

	/// <summary>
	/// RC4 is symmetric: decrypting runs the same key stream over the data again.
	/// </summary>
	public static bool gc_rc4_byte_decrypt(byte[] data, string key)
	{
		return rc4(data, key);
	}

	private static bool rc4(byte[] data, string key)
	{
		if (data == null || string.IsNullOrEmpty(key))
		{
			return false;
		}

		byte[] key_bytes = Encoding.UTF8.GetBytes(key);
		byte[] state = new byte[256];
		for (int i = 0; i < 256; ++i)
		{
			state[i] = (byte)i;
		}

		for (int i = 0, j = 0; i < 256; ++i)
		{
			j = (j + state[i] + key_bytes[i % key_bytes.Length]) & 0xFF;
			byte swap = state[i];
			state[i] = state[j];
			state[j] = swap;
		}

		for (int n = 0, i = 0, j = 0; n < data.Length; ++n)
		{
			i = (i + 1) & 0xFF;
			j = (j + state[i]) & 0xFF;
			byte swap = state[i];
			state[i] = state[j];
			state[j] = swap;
			data[n] ^= state[(state[i] + state[j]) & 0xFF];
		}
		return true;
	}
}
