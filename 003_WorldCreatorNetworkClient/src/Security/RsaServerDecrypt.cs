using System;
using System.Security.Cryptography;

namespace WorldCreator.Network.Client.Security
{
    /// <summary>
    /// Holds logic for server side decryption
    /// </summary>
    public static class RsaServerDecrypt
    {
        /// <summary>
        /// Decrypts the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="keySize">Size of the key.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Data is null or empty ERROR RSA Decrypting Data!</exception>
        public static byte[] Decrypt(byte[] data, int keySize)
        {
            // Decrypt(data, false) uses PKCS#1 v1.5 padding to match RsaClientEncrypt. Input must
            // be one modulus-sized block, 512 bytes at 4096 bits, or decryption throws a
            // CryptographicException.
            var csp = new RSACryptoServiceProvider(keySize)
            {
                PersistKeyInCsp = false
            };

            //Null check.
            if (data == null || data.Length == 0)
                throw new ArgumentException("Data is null or empty ERROR RSA Decrypting Data!", "data");

            //Import the private key.
            csp.FromXmlString("RSA_PRIVATE_KEY_XML_PLACEHOLDER");

            //Decrypt data
            return csp.Decrypt(data, false);
        }
    }
}
