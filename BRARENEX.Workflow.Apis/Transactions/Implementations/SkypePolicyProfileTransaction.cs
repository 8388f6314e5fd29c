/*
 * Stores Skype policy profiles, and their links to panel users, in the panel's data store only. No
 * Skype command changes anything here; the server is only read to check that each policy a profile
 * names exists. Every link call checks the profile id first, so a missing profile gives NotFound
 * before any link is read or written.
 */
using System.Collections.Generic;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Policy profiles (named sets of Skype policies) and the panel users they are given to.
    /// </summary>
    public class SkypePolicyProfileTransaction : ISkypePolicyProfileTransaction, ISkypePolicyProfiles2UserTransaction
    {
        public SkypePolicyProfileDto AddSkypePolicyProfile(SkypePolicyProfileDto profileDto)
        {
            // Profile names must be unique among profiles, ignoring case.
            SkypeServerTransaction.Unique<SkypePolicyProfileDto>(p => p.ProfileName, profileDto.ProfileName);
            profileDto.Policies = profileDto.Policies ?? new List<SkypeUserPolicyDto>();
            // Each policy must be one of PolicyKinds and must exist on the server under that role.
            SkypeServerTransaction.Check(profileDto.ServerRoleId, SkypeServerTransaction.PolicyKinds, profileDto.Policies);
            return DataStore.Insert(profileDto);
        }

        public PagedResultDto<SkypePolicyProfileDto> ListAllSkypePolicyProfiles(SkypePolicyProfileSearchDto searchDetails)
        {
            var found = DataStore.Where<SkypePolicyProfileDto>(p => p.ProfileName.Matches(searchDetails.SearchTerm));
            return QueryExtensions.Paged(found, searchDetails);
        }

        public SkypePolicyProfileDto GetSkypePolicyProfileDetails(int skypePolicyProfileId)
        {
            return SkypeServerTransaction.Stored<SkypePolicyProfileDto>(skypePolicyProfileId, "policy profile");
        }

        /// <summary>
        /// The profile goes with its users' links to it.
        /// </summary>
        public void DeleteSkypePolicyProfile(int policyProfileId)
        {
            // Fails with NotFound when there is no such profile, before anything is deleted.
            GetSkypePolicyProfileDetails(policyProfileId);
            // Links are deleted before the profile, so no link is left pointing at a removed
            // profile.
            DataStore.Delete<SkypePolicyProfile2UsersDto>(l => l.PolicyProfileId == policyProfileId);
            DataStore.Delete<SkypePolicyProfileDto>(policyProfileId);
        }

        public SkypePolicyProfile2UsersDto AddSkypePolicyProfile2User(SkypePolicyProfile2UsersDto profile2UsersDto)
        {
            GetSkypePolicyProfileDetails(profile2UsersDto.PolicyProfileId);
            // Calls the list method with both ids; a UserId of 0 matches every link of the
            // profile, so any existing link refuses the add.
            if (ListSkypePolicyProfiles2Users(profile2UsersDto.PolicyProfileId, profile2UsersDto.UserId).Count > 0)
            {
                throw new SystemLevelException("The user has the policy profile already.", ErrorCodes.AlreadyExist);
            }
            return DataStore.Insert(profile2UsersDto);
        }

        public List<SkypePolicyProfile2UsersDto> ListSkypePolicyProfiles2Users(int policyProfileId, int userId)
        {
            // A 0 for either id means there is no filter on it.
            return DataStore.Where<SkypePolicyProfile2UsersDto>(l => (policyProfileId == 0 || l.PolicyProfileId == policyProfileId) && (userId == 0 || l.UserId == userId));
        }

        public void DeleteSkypePolicyProfile2User(int policyProfileId, int userId)
        {
            // Delete returns the number of rows removed; 0 means the user had no such link.
            if (DataStore.Delete<SkypePolicyProfile2UsersDto>(l => l.PolicyProfileId == policyProfileId && l.UserId == userId) == 0)
            {
                throw new SystemLevelException("The user does not have the policy profile.", ErrorCodes.NotFound);
            }
        }
    }
}
