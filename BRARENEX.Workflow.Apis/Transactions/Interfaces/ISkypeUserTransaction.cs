/*
 * Declares the Skype user contract: creation, single or bulk, answers AddUpdateActionResult;
 * changes answer OperationStatus; reads answer DTOs. Users are addressed by an int id, and only
 * some members also take an IPrincipal. Those are creation, general settings, delegates and team
 * members.
 */
using System.Security.Principal;
using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Skype for Business users: the panel's record and the user on the Skype server. The caller
    /// passed in is recorded as the one who made the change.
    /// </summary>
    public interface ISkypeUserTransaction
    {
        /// <summary>
        /// A bool check on an organization and a SIP address; no user id is involved.
        /// </summary>
        bool UserSpecifiedSipExists(int organizationId, string sipAddress);
        AddUpdateActionResult AddSkypeUser(SkypeUserDto input, IPrincipal user);
        PagedResultDto<SkypeUserDto> ListSkypeUsers(SkypeUserSearchDto searchDetails);
        SkypeUserDto GetSkypeUserDetails(int skypeUserId);
        /// <summary>
        /// Takes skypeUserId, while most later members take an id named userId.
        /// </summary>
        OperationStatus DeleteSkypeUser(int skypeUserId);

        /// <summary>
        /// 1 when the user's provisioning is issued to the engineers, else 0.
        /// </summary>
        int UserHasProvisioningIssued(int skypeUserId);
        OperationStatus ChangeSkypeUserPassword(int userId, SkypeUserChangePasswordDto passwordDto);
        OperationStatus UpdateSkypeUserGeneralSettings(int userId, SkypeUserGeneralProfileDto userProfileDto, IPrincipal user);
        UserGeneralProfileDto GetSkypeUserGeneralSettings(int userId);
        SkypeUserAdvancedPropertiesDto GetSkypeUserAdvancedSettings(int userId);
        OperationStatus UpdateSkypeUserTelephonySettings(int userId, SkypeUserTelephonySettingsDto userTelephonySettingsDto);
        OperationStatus UpdateSkypeUserAdvancedSettings(int userId, SkypeUserAdvancedPropertiesDto userPropDto);
        OperationStatus UpdateSkypeUserProvStatus(int userId, SkypeUserStatusDto userStatusDto);
        OperationStatus UpdateSkypeUserForwardingSettings(int userId, SkypeUserForwardingSettingsDto userForwardingDto);
        SkypeUserForwardingSettingsDto GetSkypeUserForwardingSettings(int userId);
        /// <summary>
        /// Bulk adding answers one AddUpdateActionResult for the whole list, as the single add
        /// does.
        /// </summary>
        AddUpdateActionResult AddBulkSkypeUsers(SkypeBulkUsersListDto input, IPrincipal user);
        OperationStatus UpdateSkypeUserPolicySettings(int userId, SkypeUserPolicySettingsDto userPolicySettingsDto);
        /// <summary>
        /// Typed as object, so callers must know the runtime type; the update below takes a typed
        /// DTO and no separate id.
        /// </summary>
        object GetSkypeUserPinPolicySettings(int skypeUserId);
        OperationStatus UpdateSkypeUserPinPolicySettings(SkypeUserPinPolicySettingsDto dto);
        /// <summary>
        /// Delegates and team members come as add and remove pairs that take the same DTO type and
        /// the acting principal.
        /// </summary>
        OperationStatus AddSkypeUserDelegate(SkypeUserDelegateDto dto, IPrincipal user);
        OperationStatus RemoveSkypeUserDelegate(SkypeUserDelegateDto dto, IPrincipal user);
        OperationStatus AddSkypeUserTeamMember(SkypeUserTeamDto dto, IPrincipal user);
        OperationStatus RemoveSkypeUserTeamMember(SkypeUserTeamDto dto, IPrincipal user);
    }
}
