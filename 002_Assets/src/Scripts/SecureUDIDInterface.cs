// Written for the missing SecureUDIDInterface from its callers: a stable device id kept in PlayerPrefs, and MD5 hashing.
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public static class SecureUDIDInterface
{
	private const string UDID_KEY = "SECURE_UDID";

	public static string getSecureUDID()
	{
		if (!PlayerPrefs.HasKey(UDID_KEY))
		{
			PlayerPrefs.SetString(UDID_KEY, System.Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		return PlayerPrefs.GetString(UDID_KEY);
	}

	public static string GetMD5Hash(string input)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
