using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ICustomerSettingTransaction
    {
        /// <summary>
        /// The customer's settings, or the defaults where it has none.
        /// </summary>
        CustomerSettingDto GetCustomerSettings(int customerId);
    }
}
