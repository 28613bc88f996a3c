/*
 * RSA helpers: load a key from XML, encrypt and decrypt with PKCS#1 v1.5 padding, and sign or
 * verify SHA-256 digests with PKCS#1 signatures. Each string overload converts text to UTF-8
 * bytes, calls its byte[] overload, and uses standard Base64 for encrypted or signed output, so
 * the string Decrypt and VerifySignature expect the Base64 that Encrypt and Sign produce.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class RsaUtil
    {
        public static RSA CreateFromXmlKey(string xmlKey)
        {
            // The generated 2048-bit key is replaced by the imported one, whose size then applies.
            var rsa = RSA.Create(2048);
            rsa.FromXmlString(xmlKey);
            return rsa;
        }
        
        public static string Encrypt(this RSA rsa, string str)
        {
            var strBytes = Encoding.UTF8.GetBytes(str);
            var encrypted = Encrypt(rsa, strBytes);
            return Convert.ToBase64String(encrypted);
        }
        
        public static byte[] Encrypt(this RSA rsa, byte[] dataBytes)
        {
            // PKCS#1 v1.5 padding limits plaintext to the key size in bytes minus 11, e.g. 245
            // bytes for a 2048-bit key.
            return rsa.Encrypt(dataBytes, RSAEncryptionPadding.Pkcs1);
        }

        public static string Decrypt(this RSA rsa, string strB64)
        {
            var strBytes = Convert.FromBase64String(strB64);
            var decrypted = Decrypt(rsa, strBytes);
            return Encoding.UTF8.GetString(decrypted);
        }
        
        public static byte[] Decrypt(this RSA rsa, byte[] data)
        {
            return rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);
        }
        
        public static string Sign(this AsymmetricAlgorithm rsa, string str)
        {
            var strBytes = Encoding.UTF8.GetBytes(str);
            var signed = Sign(rsa, strBytes);
            return Convert.ToBase64String(signed);
        }
        
        public static byte[] Sign(this AsymmetricAlgorithm rsa, byte[] data)
        {
            // The data is hashed here and the formatter signs only the digest, so the algorithm
            // name given must be SHA256 to match.
            using var sha256 = SHA256.Create();
            byte[] digest = sha256.ComputeHash(data);
            var rsaFormatter = new RSAPKCS1SignatureFormatter(rsa);
            rsaFormatter.SetHashAlgorithm("SHA256");
            return rsaFormatter.CreateSignature(digest);
        }
        
        public static bool VerifySignature(this AsymmetricAlgorithm rsa, string signedData, string signatureB64)
        {
            var dataBytes = Encoding.UTF8.GetBytes(signedData);
            var signatureBytes = Convert.FromBase64String(signatureB64);
            return VerifySignature(rsa, dataBytes, signatureBytes);
        }
        
        /// <summary>
        /// Mirrors Sign with the same digest and algorithm name, returning false when the signature
        /// does not match.
        /// </summary>
        public static bool VerifySignature(this AsymmetricAlgorithm rsa, byte[] data, byte[] signature)
        {
            using var sha256 = SHA256.Create();
            var digest = sha256.ComputeHash(data);
            var rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
            rsaDeformatter.SetHashAlgorithm("SHA256");
            return rsaDeformatter.VerifySignature(digest, signature);
        }

        /// <summary>
        /// Returns the raw 32-byte SHA-256 digest of the UTF-8 bytes.
        /// </summary>
        public static byte[] HashSha256(this string str)
        {
            var strBytes = Encoding.UTF8.GetBytes(str);
            using var sha256 = SHA256.Create();
            return sha256.ComputeHash(strBytes);
        }
    }
}
