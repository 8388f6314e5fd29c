using BRARENEX.Workflow.Apis.Models.SharePoint;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISharePointSiteTransaction
    {
        SharePointSiteDto ImportSharePointSite(SharePointSiteDto input);
    }
}
