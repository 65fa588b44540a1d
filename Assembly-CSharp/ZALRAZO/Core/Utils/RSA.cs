using System;
using System.Security.Cryptography;

namespace ZALRAZO.Core.Utils
{
    public static class RSA
    {
        /// <summary>
        /// Reads a base64 DER private key (PKCS#1, else PKCS#8), as found between the PEM header and footer lines.
        /// </summary>
        public static RSACryptoServiceProvider CreateRsaProviderFromPrivateKey(string privateKey)
        {
            byte[] der = Convert.FromBase64String(privateKey);
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            try { provider.ImportRSAPrivateKey(der, out _); }
            catch (CryptographicException) { provider.ImportPkcs8PrivateKey(der, out _); }
            return provider;
        }
    }
}
