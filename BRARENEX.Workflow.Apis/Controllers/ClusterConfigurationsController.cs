/*
 * Takes cluster configuration settings over HTTP and hands them to the cluster configurations
 * transaction. Each POST action binds one concrete settings type from the request body and is
 * checked by the ValidateModel filter before its body runs. It then calls the private Update
 * helper, so every write takes one path: a transaction update with ApiUserId, and the result
 * wrapped in an OK response. The single GET action reads its search criteria from the query string
 * and returns the transaction's listing the same way. The class-level ValidateRights filter covers
 * every action, and each action's route is the prefix joined with its own template.
 */
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.Common.Logging;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.ClusterConfigurations;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Routes combine with this prefix. For example, the first action below answers POST
    /// cluster-configurations/windows/dns, and the list action, whose template is empty, answers
    /// GET cluster-configurations itself.
    /// </summary>
    [RoutePrefix("cluster-configurations")]
    [ValidateRights]
    public class ClusterConfigurationsController : BaseController
    {
        readonly IUserPermissionsTransaction _userPermissionsTransaction;
        /// <summary>
        /// Set once by the constructor and used by both Update and ListClusterConfigurations, so
        /// reads and writes share one transaction instance for the life of the controller.
        /// </summary>
        readonly IClusterConfigurationsTransaction _clusterConfigurationsTransaction;
        /// <summary>
        /// Both dependencies come in from outside; the controller neither creates nor disposes
        /// them.
        /// </summary>
        public ClusterConfigurationsController(IUserPermissionsTransaction userPermTransaction, IClusterConfigurationsTransaction clusterConfigurationsTransaction)
        {
            _userPermissionsTransaction = userPermTransaction;
            _clusterConfigurationsTransaction = clusterConfigurationsTransaction;
        }

        /// <summary>
        /// The route segment picks the bound model: windows/dns binds WinClusterDns, while
        /// linux/dns further down binds LinClusterDns, so the same role on another platform reaches
        /// a different endpoint with a different settings type.
        /// </summary>
        [Route("windows/dns")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateWindowsDnsClusterConfigurations(WinClusterDns dnsClusterConfiguration)
        {
            // The concrete object is forwarded as a ClusterConfigurationDto. Update does not
            // branch on the type, so anything type-specific happens after it reaches the
            // transaction.
            return Update(dnsClusterConfiguration);
        }
        //Update Windows Web Cluster Configurations
        [Route("windows/web")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateWindowsWebClusterConfigurations(WinClusterWeb webClusterConfiguration)
        {
            return Update(webClusterConfiguration);
        }
        //Update Windows Mail Cluster Configurations
        [Route("windows/mail")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateWindowsMailClusterConfigurations(WinClusterMail mailClusterConfiguration)
        {
            return Update(mailClusterConfiguration);
        }
        //Update Windows Database Cluster Configurations
        [Route("windows/database")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateWindowsDatabaseClusterConfigurations(WinClusterDatabase databaseClusterConfiguration)
        {
            return Update(databaseClusterConfiguration);
        }
        //Update Windows Virtualization Cluster Configurations
        [Route("windows/virtualization")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateWindowsVirtualizationClusterConfigurations(WinClusterVirtualization virtualizationClusterConfiguration)
        {
            return Update(virtualizationClusterConfiguration);
        }
        //Update Windows Sharepoint Cluster Configurations
        [Route("windows/sharepoint")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateSharePointClusterConfigurations(ClusterSharePoint sharePointClusterConfiguration)
        {
            // This action sits under the windows/ route but binds ClusterSharePoint, whose type
            // name carries no platform, and the linux group has no sharepoint endpoint.
            return Update(sharePointClusterConfiguration);
        }


        //linux
        //Update Linux DNS ClusterConfigurations
        [Route("linux/dns")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateLinuxDnsClusterConfigurations(LinClusterDns dnsClusterConfiguration)
        {
            return Update(dnsClusterConfiguration);
        }
        //Update Linux Web ClusterConfigurations
        [Route("linux/web")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateLinuxWebClusterConfigurations(LinClusterWeb webClusterConfiguration)
        {
            return Update(webClusterConfiguration);
        }


        //Update Linux Mail ClusterConfigurations
        [Route("linux/mail")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateLinuxMailClusterConfigurations(LinClusterMail mailClusterConfiguration)
        {
            return Update(mailClusterConfiguration);
        }
        //Update Linux Database ClusterConfigurations
        [Route("linux/database")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateLinuxDatabaseClusterConfigurations(LinClusterDatabase databaseClusterConfiguration)
        {
            return Update(databaseClusterConfiguration);
        }
        //Update Linux Virtualization Cluster configurations
        [Route("linux/virtualization")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateLinuxVirtualizationClusterConfigurations(LinClusterVirtualization virtualizationClusterConfiguration)
        {
            return Update(virtualizationClusterConfiguration);
        }

        //Remote
        //Update Remote Cluster Configurations
        [Route("remote/virtualization")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateRemoteVirtualizationClusterConfigurations(RemoteClusterVirtualization virtualizationClusterConfiguration)
        {
            // The remote group has only this virtualization endpoint, and it reaches the same
            // Update path as the others.
            return Update(virtualizationClusterConfiguration);
        }

        //Update Exchange Cluster Configurations
        [Route("exchange")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateExchangeClusterConfigurations(ClusterExchange exchangeClusterConfiguration)
        {
            return Update(exchangeClusterConfiguration);
        }


        //Update Skype Cluster Configurations
        [Route("skypeforbusiness")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateSkypeClusterConfigurations(ClusterSkype skypeClusterConfiguration)
        {
            return Update(skypeClusterConfiguration);
        }

        /// <summary>
        /// Reached at POST cluster-configurations/activedirectory. As with every update here, a
        /// body that fails model validation is stopped by ValidateModel before Update runs.
        /// </summary>
        [Route("activedirectory")]
        [HttpPost]
        [ValidateModel]
        //Update ActiveDirectory WorkSpace Configurations
        public HttpResponseMessage UpdateActiveDirectoryClusterConfigurations(ClusterActiveDirectory activeDirectoryClusterConfiguration)
        {
            return Update(activeDirectoryClusterConfiguration);
        }


        [Route("amazon")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateAmazonClusterConfigurations(ClusterAmazon amazonClusterConfiguration)
        {
            // Amazon, iaas and msonline settings use top-level routes with no platform segment,
            // yet they go through the same Update call as the platform-specific actions.
            return Update(amazonClusterConfiguration);
        }
        //Update Cloud Virtualization Cluster Configurations
        [Route("iaas")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateCloudVirtualizationConfigurations(CloudClusterVirtualization virClusterConfiguration)
        {
            return Update(virClusterConfiguration);
        }
        //Update Cloud MsOnline Cluster Configurations
        [Route("msonline")]
        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage UpdateCloudMsOnlineConfigurations(ClusterMsOnline msOnlineClusterConfiguration)
        {
            return Update(msOnlineClusterConfiguration);
        }

        //List cluster configurations by clusterID
        [Route("")]
        [HttpGet]
        public HttpResponseMessage ListClusterConfigurations([FromUri]ClusterConfigurationSearchDto searchDto)
        {
            // No ValidateModel filter is applied here, so the search object built by FromUri from
            // query values reaches the transaction without model validation.
            return Request.ReturnOkResponse(_clusterConfigurationsTransaction.ListClusterConfigurations(searchDto));
        }

        /// <summary>
        /// Every update stores the cluster of the role its settings type stands for.
        /// </summary>
        private HttpResponseMessage Update(ClusterConfigurationDto configuration)
        {
            // Alongside the settings, the transaction receives ApiUserId, which comes from
            // BaseController. Whatever the transaction returns is sent back through
            // ReturnOkResponse for every settings type alike.
            return Request.ReturnOkResponse(_clusterConfigurationsTransaction.UpdateClusterConfigurations(configuration, ApiUserId));
        }
    }
}
