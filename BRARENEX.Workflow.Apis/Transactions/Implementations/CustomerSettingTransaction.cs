/*
 * Reads and writes per-customer settings and per-owner Office 365 notification settings held in
 * DataStore. Notification reads can fill gaps from the defaults stored under owner 0. Saves reject
 * any item whose owner is below 1, so those defaults cannot be written through this class.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    public class CustomerSettingTransaction : ICustomerSettingTransaction
    {
        public CustomerSettingDto GetCustomerSettings(int customerId)
        {
            // With nothing stored, the caller gets a new settings object that carries only the
            // customer id; it is not saved.
            return DataStore.Find<CustomerSettingDto>(s => s.CustomerId == customerId)
                   ?? new CustomerSettingDto { CustomerId = customerId };
        }

        /// <summary>
        /// The defaults are the settings of owner 0.
        /// </summary>
        public ServiceResult<List<ConfigurationItemDto>> GetUserNotificationSettingsAsync(int ownerId, string email, bool metadata)
        {
            var section = ConfigurationSectionsEnum.O365NotificationSettings;
            var settings = DataStore.Where<ConfigurationItemDto>(c => c.Section == section && c.OwnerId == ownerId);
            if (metadata)
            {
                // Adds a copy of each owner-0 default whose service the owner has no item for,
                // stamped with the owner and the email. These copies are returned but not stored
                // here.
                settings.AddRange(DataStore.Where<ConfigurationItemDto>(c => c.Section == section && c.OwnerId == 0 && settings.All(s => s.ServiceId != c.ServiceId))
                    .Select(c => new ConfigurationItemDto { Section = section, OwnerId = ownerId, EmailAccountId = email, IsActive = c.IsActive, ServiceId = c.ServiceId, ServiceName = c.ServiceName }));
            }
            return ServiceResult.Ok(settings);
        }

        public List<ConfigurationItemDto> SaveUserNotificationSettings(ConfigurationItemsInputDto settings)
        {
            if (settings == null || settings.Items == null || settings.Items.Any(i => i.OwnerId < 1))
            {
                throw new SystemLevelException("Settings of an owner are needed.", ErrorCodes.InvalidData);
            }
            // The section is forced on every item, so a caller cannot save into another section.
            settings.Items.ForEach(i => i.Section = ConfigurationSectionsEnum.O365NotificationSettings);
            // For each item, ConfigurationItems.Save gets the stored item with the same section,
            // owner and service.
            return ConfigurationItems.Save(settings.Items, i => DataStore.Find<ConfigurationItemDto>(c => c.Section == i.Section && c.OwnerId == i.OwnerId && c.ServiceId == i.ServiceId));
        }
    }
}
