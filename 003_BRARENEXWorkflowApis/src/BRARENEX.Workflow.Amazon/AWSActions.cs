using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.CloudVirtualization;
using BRARENEX.Workflow.Apis.Transactions.Implementations;

namespace BRARENEX.Workflow.Amazon
{
    public enum CloudProviderType
    {
        AmazonWebServices
    }

    /// <summary>
    /// EC2 as the panel uses it: a Windows machine's administrator password, which EC2 keeps
    /// encrypted with the public key of the machine's key pair (RSA, PKCS#1 v1.5).
    /// </summary>
    public class AWSActions
    {
        /// <summary>
        /// The EC2 stand-in signs no requests, so the keys and region go no further.
        /// </summary>
        public AWSActions(CloudProviderType providerType, string accessKey, string secretKey, string region)
        {
        }

        /// <summary>
        /// The machine's password data from EC2, opened with the key pair's private key (PEM).
        /// </summary>
        public CloudVmPasswordDto GetDecryptedCloudPassword(string login, string instanceId, DateTime? created, string privateKey)
        {
            var data = ManagedServers.Run(ManagedServers.Aws, "Get-EC2PasswordData", new { Identity = instanceId }).Single();
            try
            {
                var password = Decrypt(Integers(privateKey), Convert.FromBase64String((string)data["PasswordData"]));
                return new CloudVmPasswordDto { Login = login, Password = Encoding.UTF8.GetString(password), Created = created };
            }
            catch (Exception)
            {
                throw new SystemLevelException("The private key does not open the machine's password data.", ErrorCodes.InvalidData);
            }
        }

        /// <summary>
        /// A new machine's random administrator password, encrypted with the key pair's public key
        /// (PEM) as EC2 keeps it.
        /// </summary>
        public static string NewPasswordData(string publicKey)
        {
            var random = new byte[12];
            using (var generator = RandomNumberGenerator.Create())
            using (var rsa = Rsa(publicKey))
            {
                generator.GetBytes(random);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(Convert.ToBase64String(random)), false));
            }
        }

        /// <summary>
        /// The integers of a PEM key: PKCS#1 or PKCS#8 private, PKCS#1 or X.509 public; a public
        /// key's last two are its modulus and exponent, a private key's last eight start so too.
        /// </summary>
        private static List<byte[]> Integers(string pem)
        {
            var values = new List<byte[]>();
            Walk(Convert.FromBase64String(Regex.Replace(pem, "-----[^-]+-----|\\s", "")), 0, int.MaxValue, values);
            return values.Skip(values.Count - (values.Count >= 8 ? 8 : 2)).ToList();
        }

        private static RSACryptoServiceProvider Rsa(string pem)
        {
            var key = Integers(pem);
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(new RSAParameters { Modulus = key[0], Exponent = key[1] });
            return rsa;
        }

        /// <summary>
        /// The message of a PKCS#1 v1.5 block, decrypted with the private exponent; a
        /// CryptographicException when the key is not the one it was encrypted for.
        /// </summary>
        private static byte[] Decrypt(List<byte[]> key, byte[] cipher)
        {
            var block = BigInteger.ModPow(Number(cipher), Number(key[2]), Number(key[0])).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            var separator = Array.IndexOf(block, (byte)0, 1);
            if (block[0] != 2 || separator < 9)
            {
                throw new CryptographicException("The key does not fit the data.");
            }
            return block.Skip(separator + 1).ToArray();
        }

        private static BigInteger Number(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        /// <summary>
        /// Collects the DER's integers, within sequences and wrapped bit and octet strings.
        /// </summary>
        private static void Walk(byte[] der, int index, int end, List<byte[]> values)
        {
            end = Math.Min(end, der.Length);
            while (index < end)
            {
                var tag = der[index++];
                int length = der[index++];
                if (length > 0x80)
                {
                    var count = length & 0x7f;
                    length = 0;
                    for (var i = 0; i < count; i++)
                    {
                        length = length * 256 + der[index++];
                    }
                }
                if (tag == 0x30 || tag == 0x04 || tag == 0x03)
                {
                    Walk(der, tag == 0x03 ? index + 1 : index, index + length, values);
                }
                else if (tag == 0x02)
                {
                    values.Add(der.Skip(index).Take(length).SkipWhile(b => b == 0).ToArray());
                }
                index += length;
            }
        }
    }
}
