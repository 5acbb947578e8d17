// Replacement for the SimpleAES library (not served): AES256.Encrypt / Decrypt of a string with a password,
// the only members LorvoTia calls. Real AES-256-CBC; key and IV derived from the password with PBKDF2 and a
// random salt stored in front of the cipher text; output is Base64.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SimpleAES
{
    public static class AES256
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plain, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (Aes aes = CreateAes(password, salt))
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string cipher, string password)
        {
            byte[] all = Convert.FromBase64String(cipher);
            byte[] salt = new byte[SaltSize];
            Array.Copy(all, salt, SaltSize);
            using (Aes aes = CreateAes(password, salt))
            using (MemoryStream input = new MemoryStream(all, SaltSize, all.Length - SaltSize))
            using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            byte[] keyAndIv = Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, Iterations, HashAlgorithmName.SHA256, 48);
            Aes aes = Aes.Create();
            aes.Key = keyAndIv[..32];
            aes.IV = keyAndIv[32..];
            return aes;
        }
    }
}
