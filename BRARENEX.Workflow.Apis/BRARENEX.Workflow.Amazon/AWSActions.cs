using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.CloudVirtualization;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;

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
                var password = Rsa(privateKey, true, Convert.FromBase64String((string)data["PasswordData"]));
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
            {
                generator.GetBytes(random);
            }
            return Convert.ToBase64String(Rsa(publicKey, false, Encoding.UTF8.GetBytes(Convert.ToBase64String(random))));
        }

        /// <summary>
        /// The data run through RSA with PKCS#1 v1.5 padding: encrypted with a public key, or
        /// decrypted with a private key (PEM, PKCS#1 or PKCS#8); an InvalidCipherTextException
        /// when the key is not the one the data was encrypted for.
        /// </summary>
        private static byte[] Rsa(string pem, bool isPrivate, byte[] data)
        {
            using (var reader = new StringReader(pem))
            {
                var read = new PemReader(reader).ReadObject();
                var pair = read as AsymmetricCipherKeyPair;
                var cipher = new Pkcs1Encoding(new RsaEngine());
                cipher.Init(!isPrivate, pair == null ? (AsymmetricKeyParameter)read : pair.Private);
                return cipher.ProcessBlock(data, 0, data.Length);
            }
        }
    }
}
