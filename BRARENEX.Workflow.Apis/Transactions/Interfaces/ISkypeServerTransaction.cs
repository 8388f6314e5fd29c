using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public partial interface ISkypeServerTransaction
    {
        /// <summary>
        /// Reaches the Skype server the settings name; the id of its Skype for Business role.
        /// </summary>
        int CheckSkypeServerConnectivity(SkypeSettingsDto settings);

        /// <summary>
        /// The services of the role ("Registrar", "ApplicationServer") in the topology.
        /// </summary>
        List<SkypeServiceDto> GetServices(int serverRoleId, string role);
        List<SkypeTopologyDto> GetRegistrarPoolSites(int serverRoleId);
        List<SkypeTopologyDto> GetServerTimeZones(int serverRoleId);
        List<string> ListPstnUsage(int serverRoleId);

        /// <summary>
        /// The services of the role given to the user (0: to any user).
        /// </summary>
        List<SkypeUserAssignmentDto> GetUserServices(string role, int serverRoleId, int userId, string searchTerm);
        List<SkypeUserAssignmentDto> AssignServices2User(string role, int userId, AssignSkypeServerPoolListDto input);
        SkypeUserPoliciesListDto GetSkypeUserPolicies(int serverRoleId, int userId);
        void AssignSkypeUserPolicies2User(int userId, AssignSkypeUserPolicyListDto input);
    }
}
