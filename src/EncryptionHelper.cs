using System;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <remarks>
    /// Provides a method used to encrypt password information for storage and retrieval.
    /// </remarks>
    public class EncryptionHelper
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>
        /// The constructor creates a <strong>TripleDES</strong> key from an embedded
        /// passphrase and a blank initialization vector.
        /// </remarks>
        public EncryptionHelper()
        {
            // create a standard TripleDES object, will be used to create the cipher
            _mobjCryptoService = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            // create the initialization vector
            _vector = System.Text.Encoding.ASCII.GetBytes(String.Empty.PadRight(_mobjCryptoService.IV.Length));

            // create standard crypto objects with the encryption key, initialization vector
            _mobjCryptoService.Key = _key;
            // Key and IV must stay identical to the ones used when values were stored. Changing
            // either leaves every existing ciphertext undecryptable.
            _mobjCryptoService.IV = _vector;

            // create a standard TripleDES object, will be used to create the cipher
            _mobjCryptoServiceUtf32 = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            // create the initialization vector
            _vectorUtf32 = System.Text.Encoding.ASCII.GetBytes(String.Empty.PadRight(_mobjCryptoServiceUtf32.IV.Length));

            // create standard crypto objects with the encryption key, initialization vector
            _mobjCryptoServiceUtf32.Key = _keyUtf32;
            // This is a separate key for the UTF-32 methods. The two pairs are not
            // interchangeable, and DecryptUTF32 relies on the first pair only for its fallback.
            _mobjCryptoServiceUtf32.IV = _vectorUtf32;
        }

        /// <summary>
        /// Encryption method.
        /// </summary>
        [Obsolete("Use EncryptUTF32 instead")]
        public string Encrypt(string source)
        {
            // Null or empty input yields an empty string rather than ciphertext, and Decrypt maps
            // empty back to empty. Non-ASCII characters are replaced by '?' before encryption, so
            // they do not survive the round trip.
            if (source == null || source.Length == 0)
            {
                return string.Empty;
            }
            // convert the source data string to a byte array
            byte[] sourceData = System.Text.Encoding.ASCII.GetBytes(source);
            // create a memory stream to receive the encrypted data
            System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream();
            // create a crypto stream, hook it up with the crypto service and memory stream
            System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, _mobjCryptoService.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            // write the encrypted data to the crypto stream
            csEncrypt.Write(sourceData, 0, sourceData.Length);
            // flush the crypto stream
            csEncrypt.FlushFinalBlock();

            // return the encrypted data as a base 64 string
            return Convert.ToBase64String(msEncrypt.ToArray());
        }

        /// <summary>
        /// Decryption method.
        /// </summary>
        [Obsolete("Use the new DecryptUTF32 method instead")]
        public string Decrypt(string source)
        {
            if (source == null || source.Length == 0)
            {
                return string.Empty;
            }
            byte[] sourceData = null;
            try
            {
                // convert the data from a base 64 string
                sourceData = System.Convert.FromBase64String(source);
            }
            catch (FormatException e)
            {
                throw new Exception(string.Format(@"Unable to convert data ""{0}"" from base 64 string.",e));
            }
            // create a stream reader used to get the decrypted data
            System.IO.StreamReader sReader = new System.IO.StreamReader(new System.Security.Cryptography.CryptoStream(new System.IO.MemoryStream(sourceData, 0, sourceData.Length), _mobjCryptoService.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read));
            try
            {
                // extract the source data until we have reached
                // the end of the stream
                return sReader.ReadToEnd();
            }
            catch (Exception e)
            {
                throw new Exception(@"Error decrypting data.", e);
            }
        }

        /// <summary>
        /// Encryption method.
        /// </summary>
        public string EncryptUTF32(string source)
        {
            // UTF-32 uses four bytes per character, so any Unicode text survives. For example,
            // "abc" is 12 bytes, PKCS7 padding brings it to 16 bytes (two 8-byte blocks), and that
            // encodes to 24 base64 characters.
            if (source == null || source.Length == 0)
            {
                return string.Empty;
            }
            // convert the source data string to a byte array
            byte[] sourceData = System.Text.Encoding.UTF32.GetBytes(source);
            // create a memory stream to receive the encrypted data
            System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream();
            // create a crypto stream, hook it up with the crypto service and memory stream
            System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, _mobjCryptoServiceUtf32.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            // write the encrypted data to the crypto stream
            csEncrypt.Write(sourceData, 0, sourceData.Length);
            // flush the crypto stream
            csEncrypt.FlushFinalBlock();

            // return the encrypted data as a base 64 string
            return Convert.ToBase64String(msEncrypt.ToArray());
        }

        /// <summary>
        /// Decryption method.
        /// </summary>
        public string DecryptUTF32(string source)
        {
            if (source == null || source.Length == 0)
            {
                return string.Empty;
            }
            byte[] sourceData = null;
            try
            {
                // convert the data from a base 64 string
                sourceData = System.Convert.FromBase64String(source);
            }
            catch (FormatException e)
            {
                throw new Exception(string.Format(@"Unable to convert data ""{0}"" from base 64 string.", e));
            }
            // create a crypto stream used to get the decrypted bytes
            System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(new System.IO.MemoryStream(sourceData, 0, sourceData.Length), _mobjCryptoServiceUtf32.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read);
            try
            {
                System.Collections.Generic.List<byte> dataBytes = new System.Collections.Generic.List<byte>();
                int dataByte;
                // Padding is only checked when the end of the stream is reached. A value encrypted
                // under the other key therefore normally fails inside this loop.
                while ((dataByte = csDecrypt.ReadByte()) != -1)
                {
                    dataBytes.Add((byte)dataByte);
                }

                // extract the source data until we have reached
                // the end of the stream
                return System.Text.Encoding.UTF32.GetString(dataBytes.ToArray());
            }
            catch (Exception e)
            {
                try
                {
                    // This is a fallback for values stored by the ASCII Encrypt method. If it
                    // fails too, the original UTF-32 error is what gets thrown.
                    return Decrypt(source);
                }
                catch (Exception)
                { }
                throw new Exception(@"Error decrypting data.", e);
            }
        }

        private System.Security.Cryptography.SymmetricAlgorithm _mobjCryptoService;
        /// <summary>
        /// Read as ASCII bytes; TripleDES accepts only a 16- or 24-byte key, and assigning the Key
        /// throws otherwise.
        /// </summary>
        private byte[] _key = System.Text.Encoding.ASCII.GetBytes(@"PLACEHOLDER-KEY-24CHARS!");
        private byte[] _vector;

        private System.Security.Cryptography.SymmetricAlgorithm _mobjCryptoServiceUtf32;
        private byte[] _keyUtf32 = System.Text.Encoding.ASCII.GetBytes(@"PLACEHOLDER-UTF32-KEY-24");
        private byte[] _vectorUtf32;
    }
}
