/*
 * Encrypts and decrypts strings with SimpleAES.AES256, using a password that is derived from two
 * static strings on every call. It also loads and decrypts text files.
 */
using System.IO;
using System.Linq;

namespace LorvoTia.Core
{
    public class Crypt
    {
        static string s = "KEY_SEED_PLACEHOLDER";
        static string ss = "KEY_MATERIAL_PLACEHOLDER";
        
        /// <summary>
        /// tries to load file, returns an empty string if it does not exist
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string LoadCryptFile(string path)
        {
            // The whole file is decrypted in one piece. Nothing is caught here, so anything
            // Decrypt throws reaches the caller.
            if (File.Exists(path))
            {
                return Crypt.Decrypt(File.ReadAllText(path));
            }
            else
                return "";
        }

        public static string Encrypt(string content)
        {            
            return SimpleAES.AES256.Encrypt(content, sss());
        }

        public static string Decrypt(string content)
        {
            return SimpleAES.AES256.Decrypt(content, sss());
        }

        /// <summary>
        /// Builds the password by walking every character of s except the last. For index i it
        /// takes ss at (character code × (i + 1)) mod ss.Length; a character with code 100 at i = 2
        /// selects ss[300 % ss.Length]. The result is s.Length − 1 characters followed by one '='.
        /// ss must be non-empty, or the modulo throws.
        /// </summary>
        private static string sss()
        {
            // ss is overwritten with its '=' characters removed. Later calls find none left, so
            // the derived password stays the same every time.
            ss = ss.Replace("=", "");
            string a = "";
            for (int i = 0; i < s.Length - 1; i++)
            {
                int pos = (s.ElementAt(i) * (i + 1)) % ss.Length;
                a = a + ss.ElementAt(pos).ToString();
            }
            a = a + "=";
            return a;
        }
    }
}
