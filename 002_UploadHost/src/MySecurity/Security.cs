/*
 * Encrypts strings to Base64 text and decrypts them back with DES, using an 8-character key and IV
 * held by the instance. The key and IV are set only through write-only properties that reject any
 * other length. Encrypt and Decrypt read the ASCII bytes of both on every call, so a value
 * round-trips only if the same key and IV are set on both sides. Empty input maps to an empty
 * string in both directions.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace MySecurity
{
    class Security
    {
        private string _Key;    //8 Chars
        private string _IV;     //8 Chars
        public string Key
        {
            // Each char becomes one ASCII byte, so 8 chars give the 8-byte key DES requires; any
            // other length throws before the field changes.
            set { this._Key = (value.Length == 8) ? value : throw new ArgumentException("Key must be 8 characters"); }
        }
        public string IV
        {
            set { this._IV = (value.Length == 8) ? value : throw new ArgumentException("IV must be 8 characters"); }
        }
        public Security()
        {
            // Both go through the properties, so even the default values pass the length check.
            this.Key = "KEY_HERE";
            this.IV = "KEY_HERE";
        }
        public Security(string newKey, string newIV)
        {
            this.Key = newKey;
            this.IV = newIV;
        }

        public string Encrypt(string EnString)
        {
            byte[] mRetVal;
            byte[] keyBytes = Encoding.ASCII.GetBytes(this._Key);
            byte[] ivBytes = Encoding.ASCII.GetBytes(this._IV);
            // The plaintext is taken as UTF-8, which is why Decrypt decodes its result with UTF-8.
            byte[] inputBytes = Encoding.UTF8.GetBytes(EnString);
            try
            {
                // Empty plaintext returns "" rather than a ciphertext, and Decrypt turns "" back
                // into "", so the empty case still round-trips.
                if (inputBytes.Length == 0)
                    return "";
                using (DESCryptoServiceProvider DES = new DESCryptoServiceProvider())
                {
                    ICryptoTransform ct = DES.CreateEncryptor(keyBytes, ivBytes);
                    // The provider's default CBC mode and PKCS7 padding always add padding: 5
                    // input bytes give one 8-byte block (12 Base64 chars), and 8 bytes give 16.
                    mRetVal = ct.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

                    return Convert.ToBase64String(mRetVal);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string Decrypt(string DeString)
        {
            byte[] mRetVal;
            byte[] keyBytes = Encoding.ASCII.GetBytes(this._Key);
            byte[] ivBytes = Encoding.ASCII.GetBytes(this._IV);
            // Malformed Base64 throws FormatException here, before the try block is entered.
            byte[] inputBytes = Convert.FromBase64String(DeString);

            try
            {
                if (inputBytes.Length == 0)
                    return "";
                using (DESCryptoServiceProvider DES = new DESCryptoServiceProvider())
                {
                    ICryptoTransform ct = DES.CreateDecryptor(keyBytes, ivBytes);
                    // With a different key or IV than Encrypt used, the padding check on the final
                    // block may fail and throw.
                    mRetVal = ct.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

                    return Encoding.UTF8.GetString(mRetVal);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
