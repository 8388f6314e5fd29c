/*
 * Checks the request objects of the Skype user actions and returns a ValidationResult built by
 * chaining Require, RequireId, RequireText, RequireSip and RequirePaging calls, each tied to a
 * field key. Every check that takes a body starts from Body, and later conditions are written to
 * hold when the body is null, so the null object is never dereferenced and the missing body is
 * what gets reported. Allowed words for options, policies, statuses and forwarding types compare
 * case-insensitively. The bulk check reuses the single-user check for each entry and reports
 * failures by index.
 */
using System;
using System.Linq;
using BRARENEX.Common.Constants;
using BRARENEX.Workflow.Apis.Constants;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Common
{
    /// <summary>
    /// Checks the requests of the Skype user actions before they run.
    /// </summary>
    public class SkypeUserValidator
    {
        /// <summary>
        /// The class holds no instance state, so this one shared instance serves every caller.
        /// </summary>
        public static readonly SkypeUserValidator Instance = new SkypeUserValidator();

        /// <summary>
        /// Order matters: the entries from the third on, EnterpriseVoice, RemoteCallControl and
        /// RemoteCallControlOnly, are the ones UpdateSkypeUserTelephonySettings requires a tel:
        /// line URI for.
        /// </summary>
        private static readonly string[] TelephonyOptions = { "AudioVideoDisabled", "PcToPc", "EnterpriseVoice", "RemoteCallControl", "RemoteCallControlOnly" };
        private static readonly string[] ArchivingPolicies = { "Uninitialized", "UseLyncArchivingPolicy", "NoArchiving", "ArchivingToExchange" };
        private static readonly string[] ProvisioningStatuses = { "Provisioned", "Issued", "Disabled" };
        private static readonly string[] ForwardingTypes = { "Off", "Immediate", "Simultaneous" };

        /// <summary>
        /// A result that holds an error when the request has no body.
        /// </summary>
        internal static ValidationResult Body(object body)
        {
            return new ValidationResult().Require(body != null, "body", "The request body is required.");
        }

        internal static bool OneOf(string value, string[] values)
        {
            // Case-insensitive, so pcToPc matches PcToPc; a null value matches none of the
            // entries.
            return values.Contains(value, StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsTel(string uri)
        {
            // Needs the tel: prefix in any case and at least one character after it, so tel: alone
            // fails while TEL:5 passes.
            return uri != null && uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) && uri.Length > 4;
        }

        private static ValidationResult Id(int id)
        {
            // Reports under the key skypeUserId, also for the checks whose parameter is named
            // userId.
            return new ValidationResult().RequireId(id, "skypeUserId");
        }

        public ValidationResult ValidateAddUser(SkypeUserDto input)
        {
            // For a null input the Require conditions below are true and RequireSip gets a
            // non-null text, so none of them reads the missing input.
            return Body(input).Require(input == null || input.UserId > 0, "UserId", "The directory user is required.")
                .Require(input == null || input.OrganizationId > 0, "OrganizationId", "The organization is required.")
                .RequireSip(input == null ? "-" : input.SipAddress, "SipAddress");
        }

        public ValidationResult SkypeUserList(SkypeUserSearchDto searchDetails)
        {
            return new ValidationResult().RequirePaging(searchDetails);
        }

        public ValidationResult GetSkypeUserDetails(int skypeUserId)
        {
            return Id(skypeUserId);
        }

        public ValidationResult DeleteSkypeUser(int skypeUserId)
        {
            return Id(skypeUserId);
        }

        public ValidationResult ChangeSkypeUserPassword(int userId, SkypeUserChangePasswordDto passwordDto)
        {
            return Body(passwordDto).RequireId(userId, "userId").RequireText(passwordDto == null ? "-" : passwordDto.Password, "Password");
        }

        public ValidationResult UpdateSkypeUserProperties(int userId, SkypeUserGeneralProfileDto userProfileDto)
        {
            return Body(userProfileDto).RequireId(userId, "userId").RequireText(userProfileDto == null ? "-" : userProfileDto.DisplayName, "DisplayName");
        }

        public ValidationResult SkypeUserGeneralSettingList(int userId)
        {
            return Id(userId);
        }

        public ValidationResult SkypeUserAdvancedSettingList(int userId)
        {
            return Id(userId);
        }

        public ValidationResult UpdateSkypeUserTelephonySettings(int userId, SkypeUserTelephonySettingsDto dto)
        {
            var result = Body(dto).RequireId(userId, "userId");
            // A null body returns before the option checks, which read the dto's fields; the
            // option must be one of the listed words, and the last three need a tel: line URI
            // while AudioVideoDisabled and PcToPc need none.
            return dto == null ? result : result
                .Require(OneOf(dto.TelephonyOption, TelephonyOptions), "TelephonyOption", "The option must be one of " + string.Join(", ", TelephonyOptions) + ".")
                .Require(!OneOf(dto.TelephonyOption, TelephonyOptions.Skip(2).ToArray()) || IsTel(dto.LineUri), "LineUri", "This option needs a tel: line URI.");
        }

        public ValidationResult UpdateSkypeUserAdvancedSettings(int userId, SkypeUserAdvancedPropertiesDto dto)
        {
            var result = Body(dto).RequireId(userId, "userId");
            // Both fields are optional: a null policy or an empty private line passes, and only a
            // given value is checked.
            return dto == null ? result : result
                .Require(dto.ExchangeArchivingPolicy == null || OneOf(dto.ExchangeArchivingPolicy, ArchivingPolicies), "ExchangeArchivingPolicy", "The policy must be one of " + string.Join(", ", ArchivingPolicies) + ".")
                .Require(string.IsNullOrEmpty(dto.PrivateLine) || IsTel(dto.PrivateLine), "PrivateLine", "The private line must be a tel: URI.");
        }

        public ValidationResult UpdateSkypeUserStatus(int userId, SkypeUserStatusDto dto)
        {
            // A null ProvisioningStatus fails, because OneOf matches no entry for null.
            return Body(dto).RequireId(userId, "userId")
                .Require(dto == null || OneOf(dto.ProvisioningStatus, ProvisioningStatuses), "ProvisioningStatus", "The status must be one of " + string.Join(", ", ProvisioningStatuses) + ".");
        }

        public ValidationResult UpdateSkypeUserForwardingSettings(int userId, SkypeUserForwardingSettingsDto dto)
        {
            var result = Body(dto).RequireId(userId, "userId");
            // Off needs no target, any other type needs a non-blank one, and the delay must be 0
            // to 60 inclusive whatever the type, so 61 fails even with forwarding Off.
            return dto == null ? result : result
                .Require(OneOf(dto.ForwardingType, ForwardingTypes), "ForwardingType", "The type must be one of " + string.Join(", ", ForwardingTypes) + ".")
                .Require(string.Equals(dto.ForwardingType, "Off", StringComparison.OrdinalIgnoreCase) || !string.IsNullOrWhiteSpace(dto.ForwardingTarget), "ForwardingTarget", "Forwarding needs a target.")
                .Require(dto.UnansweredDelay >= 0 && dto.UnansweredDelay <= 60, "UnansweredDelay", "The delay is 0 to 60 seconds.");
        }

        public ValidationResult SkypeUserForwardingSettingsList(int userId)
        {
            return Id(userId);
        }

        public ValidationResult ValidateBulkAddUser(SkypeBulkUsersListDto input)
        {
            var max = ApplicationSettings.SkypeMaximumUsersAllowedToAddInBulk;
            var result = Body(input).Require(input == null || (input.Users != null && input.Users.Count > 0), "Users", "The users are required.");
            // Returns at once when the body or users are missing, so the count and per-user checks
            // below never read a null list.
            if (!result.IsValid())
            {
                return result;
            }
            // Exceeding the limit does not stop the per-user checks, so an oversized list also
            // gets each invalid entry reported.
            result.Require(input.Users.Count <= max, "Users", string.Format(CommonConstants.SkypeBulkAdditionLimitExceedErrorMessage, max));
            for (var i = 0; i < input.Users.Count; i++)
            {
                // Each entry is checked as a single add, and a failure is keyed by its index, so a
                // failing third user shows as Users[2].
                result.Require(ValidateAddUser(input.Users[i]).IsValid(), "Users[" + i + "]", "The user needs its organization, directory user and name@domain SIP address.");
            }
            return result;
        }

        public ValidationResult UpdateSkypeUserPolicySettings(int userId, SkypeUserPolicySettingsDto dto)
        {
            return Body(dto).RequireId(userId, "userId");
        }

        public ValidationResult SkypeUserPinPolicySettings(int skypeUserId)
        {
            return Id(skypeUserId);
        }

        public ValidationResult UpdateSkypeUserPinPolicySettings(SkypeUserPinPolicySettingsDto dto)
        {
            // The PIN must have 5 to 24 characters, each a digit as char.IsDigit sees it, so 1234
            // and 12a45 fail while 12345 passes.
            return Body(dto).Require(dto == null || dto.SkypeUserId > 0, "SkypeUserId", "The Skype user is required.")
                .Require(dto == null || (dto.Pin != null && dto.Pin.Length >= 5 && dto.Pin.Length <= 24 && dto.Pin.All(char.IsDigit)), "Pin", "The PIN is 5 to 24 digits.");
        }

        public ValidationResult AddSkypeUserDelegate(SkypeUserDelegateDto dto)
        {
            return Member(dto, dto == null ? 0 : dto.SkypeUserId, dto == null ? "-" : dto.DelegateSipAddress, "DelegateSipAddress");
        }

        public ValidationResult RemoveSkypeUserDelegate(SkypeUserDelegateDto dto)
        {
            // Removing a delegate is checked exactly as adding one, and the team member removal
            // below does the same.
            return AddSkypeUserDelegate(dto);
        }

        public ValidationResult AddSkypeUserTeamMember(SkypeUserTeamDto dto)
        {
            return Member(dto, dto == null ? 0 : dto.SkypeUserId, dto == null ? "-" : dto.MemberSipAddress, "MemberSipAddress");
        }

        public ValidationResult RemoveSkypeUserTeamMember(SkypeUserTeamDto dto)
        {
            return AddSkypeUserTeamMember(dto);
        }

        private static ValidationResult Member(object dto, int skypeUserId, string sipAddress, string key)
        {
            // Shared by the delegate and team member checks: a body, a positive Skype user id and
            // a SIP address under the given key.
            return Body(dto).Require(dto == null || skypeUserId > 0, "SkypeUserId", "The Skype user is required.").RequireSip(sipAddress, key);
        }
    }
}
