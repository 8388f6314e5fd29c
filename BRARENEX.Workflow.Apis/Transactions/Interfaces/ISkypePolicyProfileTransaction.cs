/*
 * Declares adding, paged listing, reading and deleting Skype policy profiles; the listing takes
 * its filters in SkypePolicyProfileSearchDto.
 */
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISkypePolicyProfileTransaction
    {
        SkypePolicyProfileDto AddSkypePolicyProfile(SkypePolicyProfileDto profileDto);
        PagedResultDto<SkypePolicyProfileDto> ListAllSkypePolicyProfiles(SkypePolicyProfileSearchDto searchDetails);
        SkypePolicyProfileDto GetSkypePolicyProfileDetails(int skypePolicyProfileId);
        /// <summary>
        /// The only member that returns nothing, and its parameter is named policyProfileId rather
        /// than skypePolicyProfileId.
        /// </summary>
        void DeleteSkypePolicyProfile(int policyProfileId);
    }
}
