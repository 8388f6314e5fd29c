using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The settings of the configuration sections: store items under the section's name.
    /// </summary>
    internal static class ConfigurationItems
    {
        /// <summary>
        /// The section's items; without metadata only each name with its value.
        /// </summary>
        public static object Get(string section, bool metadata)
        {
            var items = DataStore.Where<ConfigurationItemDto>(c => c.Section == section);
            return metadata ? (object)items : Values(section);
        }

        public static Dictionary<string, string> Values(string section)
        {
            return DataStore.Where<ConfigurationItemDto>(c => c.Section == section).ToDictionary(c => c.Name, c => c.Value);
        }

        /// <summary>
        /// An administrator sets the values of the section's settings by name; a name the section
        /// lacks is refused.
        /// </summary>
        public static List<ConfigurationItemDto> Set(string section, ConfigurationItemsInputDto settings, int apiUserId)
        {
            RequireAdministrator(apiUserId);
            var names = Values(section);
            var unknown = settings.Items.Select(i => i == null ? null : i.Name).Where(n => n == null || !names.ContainsKey(n)).ToList();
            if (unknown.Count > 0)
            {
                throw new SystemLevelException(section + " has no setting '" + string.Join("', '", unknown) + "'.", ErrorCodes.InvalidData);
            }
            settings.Items.ForEach(i => i.Section = section);
            return Save(settings.Items, i => DataStore.Find<ConfigurationItemDto>(c => c.Section == section && c.Name == i.Name));
        }

        /// <summary>
        /// Stores each item over the stored one it matches, or as a new one.
        /// </summary>
        public static List<ConfigurationItemDto> Save(List<ConfigurationItemDto> items, Func<ConfigurationItemDto, ConfigurationItemDto> stored)
        {
            foreach (var item in items)
            {
                var found = stored(item);
                item.Id = found == null ? 0 : found.Id;
                if (found == null)
                {
                    DataStore.Insert(item);
                }
                else
                {
                    DataStore.Update(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Panel-wide settings are the administrator's to change.
        /// </summary>
        public static void RequireAdministrator(int apiUserId)
        {
            var user = DataStore.Find<UserDto>(apiUserId);
            if (user == null || !user.IsAdmin)
            {
                throw new SystemLevelException("Only an administrator changes the panel's configuration.", ErrorCodes.InvalidAccess);
            }
        }
    }
}
