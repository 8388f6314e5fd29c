using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    public class CustomerSettingTransaction : ICustomerSettingTransaction
    {
        public CustomerSettingDto GetCustomerSettings(int customerId)
        {
            return DataStore.Find<CustomerSettingDto>(s => s.CustomerId == customerId)
                   ?? new CustomerSettingDto { CustomerId = customerId };
        }
    }
}
