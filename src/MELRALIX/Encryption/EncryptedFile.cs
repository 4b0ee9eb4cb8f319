/*
 * Writes data as UTF-8 JSON encrypted with AES and reads it back. Both directions build the cipher
 * through CreateAes, so they share one key. The IV travels in the file: WriteFile puts a fresh one
 * before the cipher text, and ReadFile reads back BlockSize / 8 bytes, 16 for AES, before
 * decrypting.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace MELRALIX.Encryption
{
    /// <summary>
    /// The game's settings file format: the data as JSON, encrypted with AES. The file starts
    /// with the 16-byte IV, followed by the cipher text. Relative paths are under the
    /// persistent data path.
    /// </summary>
    public static class EncryptedFile
    {
        private const string KEY_SEED = "MELRALIX.Encryption.EncryptedFile";

        public static bool Exists(string path)
        {
            return File.Exists(GetFullPath(path));
        }

        public static void WriteFile<T>(string path, T data)
        {
            string fullPath = GetFullPath(path);
            string directory = Path.GetDirectoryName(fullPath);

            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));

            using Aes aes = CreateAes();
            // A new IV on each write makes the same data give different bytes each time.
            aes.GenerateIV();

            using FileStream file = File.Create(fullPath);
            file.Write(aes.IV, 0, aes.IV.Length);

            using CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write);
            crypto.Write(plain, 0, plain.Length);
        }

        public static T ReadFile<T>(string path)
        {
            using FileStream file = File.OpenRead(GetFullPath(path));
            using Aes aes = CreateAes();

            byte[] iv = new byte[aes.BlockSize / 8];
            // A file shorter than the IV makes ReadExactly throw EndOfStreamException.
            file.ReadExactly(iv, 0, iv.Length);
            aes.IV = iv;

            using CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read);
            using StreamReader reader = new StreamReader(crypto, Encoding.UTF8);

            return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // SHA-256 yields 32 bytes, so the key is an AES-256 key.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(KEY_SEED));
            return aes;
        }

        private static string GetFullPath(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);
        }
    }
}
