/*
 * Creates, licenses, deletes and reads a tenant's directory users. Before any licence is given,
 * LicenseFailure compares the requested offers with Office365Tenants.Licenses. When an offer has
 * no free licence, it answers BadRequest instead of throwing. Each change is sent to the directory
 * first and then stored, and the licence calls answer with the tenant's availability recounted
 * after the change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRARENEX.DAL;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    public partial class Office365Transaction : IO365UserTransaction
    {
        /// <summary>
        /// Makes the user in the tenant's directory with the licences; a licence the tenant does
        /// not hold, or has none left of, fails the call (Result null).
        /// </summary>
        public O365CreateUserResult AddO365UsersAsync(int parentApiUserId, O365UserDto input)
        {
            var organization = Office365Tenants.Find(input.O365OrganizationId);
            // The principal name is the user name at the tenant's domain. No stored user may have
            // it yet.
            var upn = input.UserName + "@" + organization.Domain;
            if (DataStore.Find<O365UserDto>(u => u.UserPrincipalName == upn) != null)
            {
                throw new SystemLevelException("The user " + upn + " exists already.", ErrorCodes.AlreadyExist);
            }
            // Repeated offers are asked for once, so one user needs one free licence per offer.
            var licenses = input.ProvisionLicenses.Select(l => l.SkuId).Distinct().ToList();
            var failure = LicenseFailure(organization.Id, licenses);
            if (failure != null)
            {
                return failure;
            }
            Office365Tenants.Run("New-MsolUser", new { Identity = upn, TenantId = organization.AzureDirectoryOrgId, input.DisplayName, input.Password, Licenses = licenses });
            input.UserPrincipalName = upn;
            input.Licenses = licenses;
            // The password is sent online but cleared before the user is stored. The request's
            // licence list is cleared as well, and Licenses takes its place.
            input.Password = null;
            input.ProvisionLicenses = null;
            input.Files = new List<O365UserFileDto> { new O365UserFileDto { OriginalValue = upn } };
            input.ResourceId = organization.Id;
            // Done recounts after the insert, so the new user already counts as consuming its
            // licences.
            return Done(organization.Id, DataStore.Insert(input));
        }

        /// <summary>
        /// Gives the user the licences of a positive Quantity and takes back those of a negative one.
        /// </summary>
        public O365CreateUserResult AddO365UserLicensesAsync(int organizationId, int parentApiUserId, int userId, O365UpdateLicenseDto input)
        {
            var user = FindUser(organizationId, userId);
            // Only offers with a positive Quantity that the user lacks are checked and added, and
            // a Quantity of zero does nothing. Example: a user holds A and B, and the request has
            // A at -1 and C at +1. C is checked for a free licence, and the user ends with B and
            // C.
            var added = input.ProvisionLicenses.Where(l => l.Quantity > 0).Select(l => l.SkuId).Except(user.Licenses).ToList();
            // The check counts licences as held before this call's removals, so freeing a licence
            // here does not make room for another in the same call.
            var failure = LicenseFailure(organizationId, added);
            if (failure != null)
            {
                return failure;
            }
            user.Licenses = user.Licenses.Except(input.ProvisionLicenses.Where(l => l.Quantity < 0).Select(l => l.SkuId)).Union(added).ToList();
            // The full licence list is sent, not only the difference.
            Office365Tenants.Run("Set-MsolUserLicense", new { Identity = user.UserPrincipalName, user.Licenses });
            DataStore.Update(user);
            return Done(organizationId, user);
        }

        public ServiceResult<ResponseDto> DeleteO365UsersAsync(int organizationId, int parentApiUserId, int userId)
        {
            var user = FindUser(organizationId, userId);
            // The user is removed online first and then from the store.
            Office365Tenants.Run("Remove-MsolUser", new { Identity = user.UserPrincipalName });
            DataStore.Delete<O365UserDto>(user.Id);
            return ServiceResult.Ok(new ResponseDto { IsSuccess = true, Id = user.Id, Message = user.UserPrincipalName + " has been deleted." });
        }

        public ServiceResult<O365UserDto> GetO365UserDetailsAsync(int o365UserId)
        {
            return ServiceResult.Ok(GetO365UserDetails(o365UserId).O365UserDetails);
        }

        public O365UserDetailsResult GetO365UserDetails(int o365UserId)
        {
            // The user is looked up by id alone, with no tenant check.
            var user = DataStore.Find<O365UserDto>(o365UserId);
            if (user == null)
            {
                throw new SystemLevelException("Office 365 user not found.", ErrorCodes.NotFound);
            }
            return new O365UserDetailsResult { O365UserDetails = user };
        }

        public ServiceResult<ResponseDto> ChangeO365UserPasswordAsync(int organizationId, int o365UserId, string password, bool force)
        {
            var user = FindUser(organizationId, o365UserId);
            // The new password is sent but not stored.
            Office365Tenants.Run("Set-MsolUserPassword", new { Identity = user.UserPrincipalName, NewPassword = password, ForceChangePassword = force });
            return ServiceResult.Ok(new ResponseDto { IsSuccess = true, Id = user.Id, Message = "The password of " + user.UserPrincipalName + " has been changed." });
        }

        private static O365UserDto FindUser(int organizationId, int userId)
        {
            Office365Tenants.Find(organizationId);
            var user = DataStore.Find<O365UserDto>(userId);
            // A user of another tenant gives the same NotFound as a missing user. The tenant
            // itself is checked first.
            if (user == null || user.O365OrganizationId != organizationId)
            {
                throw new SystemLevelException("Office 365 user not found.", ErrorCodes.NotFound);
            }
            return user;
        }

        /// <summary>
        /// The failed answer when the tenant holds no free licence of one of the offers; else null.
        /// </summary>
        private static O365CreateUserResult LicenseFailure(int organizationId, List<string> licenses)
        {
            var available = Office365Tenants.Licenses(organizationId);
            // The first offer without a free licence is named, and an empty list gives null.
            // Example: an offer with Available 5 and Consumed 5 is refused, while Consumed 4
            // passes.
            var missing = licenses.FirstOrDefault(s => !available.Any(l => l.SkuId == s && l.Consumed < l.Available));
            return missing == null
                ? null
                : new O365CreateUserResult
                {
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    Value = new MessageModel { Message = "The organization holds no free licence of " + missing + "." }
                };
        }

        private static O365CreateUserResult Done(int organizationId, O365UserDto user)
        {
            return new O365CreateUserResult
            {
                HttpStatusCode = HttpStatusCode.OK,
                Value = user,
                Result = new O365LicensesResult { O365OrganizationId = organizationId, LicensesAvailability = Office365Tenants.Licenses(organizationId) }
            };
        }
    }
}
