/*
 * Keeps one two-factor setting per user, holding its chosen type, a TOTP secret and a verified
 * flag. Every write goes through Store, which creates the row with a fresh secret on first use and
 * clears the verified flag. Because of this, choosing a type or generating a new app secret needs
 * a later VerifyOTP. VerifyOTP and SendVerificationCode only work through Chosen, which needs the
 * passed type to match the stored one. Email codes are the current PIN of the same secret, mailed
 * out and accepted within a wider window.
 */
using System;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Authentication;
using Google.Authenticator;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The users' second factor: a TOTP secret per user whose codes come from an authenticator app
    /// (AuthApp) or by mail (Email, valid longer).
    /// </summary>
    public partial class UserTransaction
    {
        private const string AuthApp = "AuthApp";
        private static readonly TwoFactorAuthenticator Authenticator = new TwoFactorAuthenticator();

        public TwoFASettingDto GetUser2FASettings(int userId)
        {
            // A user with no stored row gets an unsaved blank setting rather than null.
            var setting = DataStore.Find<TwoFASettingDto>(s => s.UserId == userId) ?? new TwoFASettingDto { UserId = userId };
            // The secret is blanked on every setting this method returns, so its callers never
            // receive the key.
            setting.SecretKey = null;
            return setting;
        }

        public TwoFASettingDto SaveUser2FASettings(TwoFASettingDto settings, int userId)
        {
            if (DataStore.Find<TwoFactorAuthTypeDto>(t => t.IsActive && t.Name == settings.AuthType) == null)
            {
                throw new SystemLevelException("No active two-factor type " + settings.AuthType + ".", ErrorCodes.InvalidData);
            }
            Store(userId, s => s.AuthType = settings.AuthType);
            return GetUser2FASettings(userId);
        }

        public SetupCode GenerateAuthAppConf(int userId)
        {
            // A new 32-character hex secret replaces the old one, and Store clears verification,
            // so codes from the old secret no longer validate.
            var setting = Store(userId, s => s.SecretKey = Guid.NewGuid().ToString("N"));
            return Authenticator.GenerateSetupCode("BRARENEX", GetUserDetails(userId).Email, setting.SecretKey, false);
        }

        public TwoFASettingDto VerifyOTP(TwoFASettingDto input, int userId)
        {
            var setting = Chosen(input.AuthType, userId);
            // The window is 30 seconds for the app and 300 seconds for any other type, matching
            // the five minutes the mailed code states.
            var tolerance = TimeSpan.FromSeconds(setting.AuthType == AuthApp ? 30 : 300);
            if (!Authenticator.ValidateTwoFactorPIN(setting.SecretKey, input.Otp, tolerance))
            {
                throw new SystemLevelException("The code is wrong or stale.", ErrorCodes.InvalidData);
            }
            // This is the only change given to Store that sets IsVerified back to true, since
            // Store clears it before applying the change.
            Store(userId, s => s.IsVerified = true);
            return GetUser2FASettings(userId);
        }

        public string SendVerificationCode(string authtype, int userId)
        {
            var setting = Chosen(authtype, userId);
            if (setting.AuthType == AuthApp)
            {
                throw new SystemLevelException("The authenticator app makes its own codes.", ErrorCodes.InvalidData);
            }
            var email = GetUserDetails(userId).Email;
            // The PIN is computed now from the stored secret. VerifyOTP later checks it against
            // the same secret with the 300-second window.
            SendEmailHelper.Send(email, "Your verification code", "Your verification code is " + Authenticator.GetCurrentPIN(setting.SecretKey) + ". It is valid for 5 minutes.");
            return email;
        }

        /// <summary>
        /// The user's setting of the type it chose; a type it did not choose is refused.
        /// </summary>
        private static TwoFASettingDto Chosen(string authType, int userId)
        {
            // A setting without a secret counts as not set up.
            var setting = DataStore.Find<TwoFASettingDto>(s => s.UserId == userId && s.AuthType == authType && s.SecretKey != null);
            if (setting == null)
            {
                throw new SystemLevelException("Two-factor type " + authType + " is not set up for the user.", ErrorCodes.InvalidData);
            }
            return setting;
        }

        /// <summary>
        /// Changes the user's setting (made, with a secret, on first use); any change but the
        /// verification itself leaves it unverified.
        /// </summary>
        private static TwoFASettingDto Store(int userId, Action<TwoFASettingDto> change)
        {
            var setting = DataStore.Find<TwoFASettingDto>(s => s.UserId == userId)
                          ?? DataStore.Insert(new TwoFASettingDto { UserId = userId, SecretKey = Guid.NewGuid().ToString("N") });
            setting.IsVerified = false;
            change(setting);
            DataStore.Update(setting);
            return setting;
        }
    }
}
