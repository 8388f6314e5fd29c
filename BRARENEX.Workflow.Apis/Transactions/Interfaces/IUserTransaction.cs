using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.Shared;
using Google.Authenticator;
using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IUserTransaction
    {
        UserDto GetUserDetails(int userId);
        DataDto<UserDto> GetUserProfileAsync(int apiUserId);

        /// <summary>
        /// The user's two-factor choice, without its secret.
        /// </summary>
        TwoFASettingDto GetUser2FASettings(int userId);
        TwoFASettingDto SaveUser2FASettings(TwoFASettingDto settings, int userId);

        /// <summary>
        /// A new authenticator-app key for the user, with its QR image.
        /// </summary>
        SetupCode GenerateAuthAppConf(int userId);

        /// <summary>
        /// Refuses (InvalidData) a wrong or stale code; a right one verifies the choice.
        /// </summary>
        TwoFASettingDto VerifyOTP(TwoFASettingDto input, int userId);

        /// <summary>
        /// Mails the user the current code of its chosen type; returns the address.
        /// </summary>
        string SendVerificationCode(string authtype, int userId);
    }
}
