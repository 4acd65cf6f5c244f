using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

/// <summary>
/// Writes the profile to Base.fileProfile serialized and AES-encrypted, reads it back, and saves
/// downloaded and recorded tracks.
/// </summary>
public class Saver {

	// Key and initial vector of the profile file's encryption.
	private static readonly byte[] key = {
		0x3a, 0x91, 0x5c, 0x07, 0xe4, 0x2b, 0x68, 0xd1, 0x4f, 0xb3, 0x16, 0x8e, 0xc5, 0x70, 0x2d, 0x99,
		0x61, 0x0a, 0xf7, 0x3e, 0x84, 0x5b, 0xc2, 0x19, 0xae, 0x47, 0xd6, 0x23, 0x7c, 0xe8, 0x05, 0xb0 };
	private static readonly byte[] iv = {
		0x72, 0x1f, 0xc9, 0x46, 0x0b, 0xd8, 0x35, 0xa4, 0x5e, 0x93, 0x28, 0xf1, 0x6c, 0x0d, 0xba, 0x57 };

	public static void EncryptProfileFile () {
		using (Aes aes = Aes.Create())
		using (FileStream file = File.Create(Base.fileProfile))
		using (CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write)) {
			new BinaryFormatter().Serialize(crypto, Base.profile);
		}
	}

	public static void DecryptProfileFile () {
		using (Aes aes = Aes.Create())
		using (FileStream file = File.OpenRead(Base.fileProfile))
		using (CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read)) {
			Base.profile = (Base.MainData)new BinaryFormatter().Deserialize(crypto);
		}
	}

	/// <summary>Writes the bytes as they are, such as a downloaded track.</summary>
	public static void BinarySave (byte[] bytes, string path) {
		File.WriteAllBytes(path, bytes);
	}

	/// <summary>Writes the object with BinaryFormatter, such as a recorded NPCtracker.Header.</summary>
	public static void BinarySave (object data, string path) {
		using (FileStream file = File.Create(path)) {
			new BinaryFormatter().Serialize(file, data);
		}
	}
}
