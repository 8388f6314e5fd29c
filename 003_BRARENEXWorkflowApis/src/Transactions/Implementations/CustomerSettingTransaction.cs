using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Customer;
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

        /// <summary>
        /// The defaults are the settings of owner 0.
        /// </summary>
        public ServiceResult<List<ConfigurationItemDto>> GetUserNotificationSettingsAsync(int ownerId, string email, bool metadata)
        {
            var settings = DataStore.Where<ConfigurationItemDto>(c => c.OwnerId == ownerId);
            if (metadata)
            {
                settings.AddRange(DataStore.Where<ConfigurationItemDto>(c => c.OwnerId == 0 && settings.All(s => s.ServiceId != c.ServiceId))
                    .Select(c => new ConfigurationItemDto { OwnerId = ownerId, EmailAccountId = email, IsActive = c.IsActive, ServiceId = c.ServiceId, ServiceName = c.ServiceName }));
            }
            return ServiceResult.Ok(settings);
        }

        public List<ConfigurationItemDto> SaveUserNotificationSettings(ConfigurationItemsInputDto settings)
        {
            if (settings == null || settings.Items == null || settings.Items.Any(i => i.OwnerId < 1))
            {
                throw new SystemLevelException("Settings of an owner are needed.", ErrorCodes.InvalidData);
            }
            foreach (var item in settings.Items)
            {
                var stored = DataStore.Find<ConfigurationItemDto>(c => c.OwnerId == item.OwnerId && c.ServiceId == item.ServiceId);
                item.Id = stored == null ? 0 : stored.Id;
                if (stored == null)
                {
                    DataStore.Insert(item);
                }
                else
                {
                    DataStore.Update(item);
                }
            }
            return settings.Items;
        }
    }
}
