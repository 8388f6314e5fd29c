using System;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The organizations' SharePoint sites.
    /// </summary>
    public class SharePointSiteTransaction : ISharePointSiteTransaction
    {
        /// <summary>
        /// Takes a site that exists on the SharePoint server into the named organization of the
        /// customer, which is made when there is none.
        /// </summary>
        public SharePointSiteDto ImportSharePointSite(SharePointSiteDto input)
        {
            ManagedServers.Run(ManagedServers.SharePoint, "Get-SPSite", new { Identity = input.Url });
            if (DataStore.Find<SharePointSite>(s => string.Equals(s.Url, input.Url, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The site is in the panel already.", ErrorCodes.AlreadyExist);
            }
            var organization = Organizations.Claim(input.SystemName, null, input.CustomerId, null, false);
            organization.IsSharePoint = true;
            organization.SharePointUrl = organization.SharePointUrl ?? input.Url;
            DataStore.Update(organization);
            input.Id = DataStore.Insert(new SharePointSite { OrganizationId = organization.Id, Url = input.Url }).Id;
            return input;
        }
    }
}
