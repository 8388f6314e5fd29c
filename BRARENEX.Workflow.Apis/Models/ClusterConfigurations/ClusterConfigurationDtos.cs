/*
 * Data types for role cluster configurations and their search.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.ClusterConfigurations
{
    /// <summary>
    /// The cluster of a role: the servers that hold it and its settings, stored under the role's
    /// configuration section (one cluster per section).
    /// </summary>
    public class ClusterConfigurationDto
    {
        public int Id { get; set; }
        public string Section { get; set; }
        /// <summary>
        /// Required on a list rejects only null, so an empty ServerIds list passes.
        /// </summary>
        [Required]
        public List<int> ServerIds { get; set; }
        /// <summary>
        /// Settings holds free-form text pairs with no validation here and may be null.
        /// </summary>
        public Dictionary<string, string> Settings { get; set; }
    }

    public class ClusterConfigurationSearchDto
    {
        /// <summary>
        /// Both filters are optional and either may be null.
        /// </summary>
        public int? ClusterId { get; set; }
        public string Section { get; set; }
    }

    /// <summary>
    /// Each subclass adds no members, so only its type tells which role and which Windows, Linux,
    /// remote or cloud variant the cluster data is for.
    /// </summary>
    public class WinClusterDns : ClusterConfigurationDto { }
    public class WinClusterWeb : ClusterConfigurationDto { }
    public class WinClusterMail : ClusterConfigurationDto { }
    public class WinClusterDatabase : ClusterConfigurationDto { }
    public class WinClusterVirtualization : ClusterConfigurationDto { }
    public class ClusterSharePoint : ClusterConfigurationDto { }
    public class LinClusterDns : ClusterConfigurationDto { }
    public class LinClusterWeb : ClusterConfigurationDto { }
    public class LinClusterMail : ClusterConfigurationDto { }
    public class LinClusterDatabase : ClusterConfigurationDto { }
    public class LinClusterVirtualization : ClusterConfigurationDto { }
    public class RemoteClusterVirtualization : ClusterConfigurationDto { }
    public class ClusterExchange : ClusterConfigurationDto { }
    public class ClusterSkype : ClusterConfigurationDto { }
    public class ClusterActiveDirectory : ClusterConfigurationDto { }
    public class ClusterAmazon : ClusterConfigurationDto { }
    public class CloudClusterVirtualization : ClusterConfigurationDto { }
    public class ClusterMsOnline : ClusterConfigurationDto { }
}
