/*
 * Declares reading the disk usage settings, optionally with metadata, and saving them from
 * configuration items for a user.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IDiskUsageTransaction
    {
        object GetDiskUsageSettings(bool metadata);
        List<ConfigurationItemDto> SaveDiskUsageSettings(ConfigurationItemsInputDto settings, int apiUserId);
    }
}
