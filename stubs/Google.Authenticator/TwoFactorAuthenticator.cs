// Replacement of the GoogleAuthenticator library (namespace Google.Authenticator), which no registry
// serves: only the members the panel calls. The TOTP codes (RFC 6238: 6 digits, 30-second steps, the
// secret's UTF-8 bytes as key) are computed and checked by the Otp.NET package; the set-up QR image,
// which holds the otpauth:// key URI, is drawn by the QRCoder package, as the library does.
using System;
using System.Text;
using OtpNet;
using QRCoder;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public string ManualEntryKey { get; set; }
        public string QrCodeSetupImageUrl { get; set; }
    }

    public class TwoFactorAuthenticator
    {
        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, bool secretIsBase32, int qrPixelsPerModule = 3)
        {
            var key = Base32Encoding.ToString(Key(accountSecretKey, secretIsBase32)).TrimEnd('=');
            var uri = "otpauth://totp/" + Uri.EscapeDataString(issuer + ":" + accountTitleNoSpaces) + "?secret=" + key + "&issuer=" + Uri.EscapeDataString(issuer);
            using (var data = new QRCodeGenerator().CreateQrCode(uri, QRCodeGenerator.ECCLevel.M))
            {
                return new SetupCode
                {
                    ManualEntryKey = key,
                    QrCodeSetupImageUrl = "data:image/png;base64," + Convert.ToBase64String(new PngByteQRCode(data).GetGraphic(qrPixelsPerModule))
                };
            }
        }

        public string GetCurrentPIN(string accountSecretKey)
        {
            return new Totp(Key(accountSecretKey, false)).ComputeTotp();
        }

        /// <summary>
        /// Whether the code is the key's code at some moment within the tolerance of now.
        /// </summary>
        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, TimeSpan timeTolerance)
        {
            var steps = (int)(timeTolerance.TotalSeconds / 30);
            long step;
            return new Totp(Key(accountSecretKey, false)).VerifyTotp(twoFactorCodeFromClient ?? "", out step, new VerificationWindow(steps, steps));
        }

        private static byte[] Key(string secret, bool isBase32)
        {
            return isBase32 ? Base32Encoding.ToBytes(secret) : Encoding.UTF8.GetBytes(secret);
        }
    }
}
