using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ClusterConfigurations;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IClusterConfigurationsTransaction
    {
        /// <summary>
        /// Stores the cluster of the role its type stands for, over the one stored before.
        /// </summary>
        ClusterConfigurationDto UpdateClusterConfigurations(ClusterConfigurationDto configuration, int apiUserId);
        List<ClusterConfigurationDto> ListClusterConfigurations(ClusterConfigurationSearchDto searchDto);

        /// <summary>
        /// The cluster of the role on the platform (Windows when none is given); null when none is stored.
        /// </summary>
        ClusterConfigurationDto GetPanelConfigurations(string serverRoleType, string platform);
    }
}
