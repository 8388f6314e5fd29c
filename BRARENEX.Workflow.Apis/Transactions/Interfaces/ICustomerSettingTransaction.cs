using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Customer;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ICustomerSettingTransaction
    {
        /// <summary>
        /// The customer's settings, or the defaults where it has none.
        /// </summary>
        CustomerSettingDto GetCustomerSettings(int customerId);

        /// <summary>
        /// The owner's notification settings; with metadata, also the services it has none for,
        /// as the defaults have them, to the email given.
        /// </summary>
        ServiceResult<List<ConfigurationItemDto>> GetUserNotificationSettingsAsync(int ownerId, string email, bool metadata);

        List<ConfigurationItemDto> SaveUserNotificationSettings(ConfigurationItemsInputDto settings);
    }
}
