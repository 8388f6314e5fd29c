using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISkypePolicyProfiles2UserTransaction
    {
        SkypePolicyProfile2UsersDto AddSkypePolicyProfile2User(SkypePolicyProfile2UsersDto profile2UsersDto);

        /// <summary>
        /// The profiles' users; of one profile, or of one user, or all (0).
        /// </summary>
        List<SkypePolicyProfile2UsersDto> ListSkypePolicyProfiles2Users(int policyProfileId, int userId);
        void DeleteSkypePolicyProfile2User(int policyProfileId, int userId);
    }
}
