using System;
using System.Security.Cryptography;

namespace WorldCreator.Network.Client.Security
{
    /// <summary>
    /// Hold logic for client side encryption.
    /// </summary>
    public static class RsaClientEncrypt
    {
        /// <summary>
        /// Encrypts the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="keySize">Size of the key.</param>
        /// <returns>encrypted data</returns>
        /// <exception cref="ArgumentException">
        /// Data is null or empty ERROR RSA Encrypting Data!
        /// or
        /// $"Data Input too large. This should be a text file such as an csv! Input size: {keyBuffer}"
        /// </exception>
        public static byte[] Encrypt(byte[] data, int keySize)
        {
            // Capacity example: ((4096 - 384) / 8) + 37 = 501 bytes, which is keySize / 8 - 11.
            // That is the modulus size minus the 11 bytes of PKCS#1 v1.5 padding used by
            // Encrypt(data, false). PersistKeyInCsp false keeps the key out of the machine key
            // store.
            var csp = new RSACryptoServiceProvider(keySize)
            {
                PersistKeyInCsp = false
            };

            //Null check.
            if (data == null || data.Length == 0)
                throw new ArgumentException("Data is null or empty ERROR RSA Encrypting Data!", "data");

            //Calculate maximum input size in bytes
            var keyBuffer = ((keySize - 384) / 8) + 37;

            //Input size check.
            if (data.Length > keyBuffer)
                throw new ArgumentException(
                    $"Data Input too large. This should be a text file such as an csv! Input size: {keyBuffer}", "data");

            //Import public key whom we know
            csp.FromXmlString("RSA_PUBLIC_KEY_XML_PLACEHOLDER");

            //Encrypt data
            return csp.Encrypt(data, false);
        }
    }
}
