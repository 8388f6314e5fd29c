/*
 * Declares reading the bandwidth usage settings, optionally with metadata, and saving them from
 * configuration items on behalf of a user.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IBandWidthUsageTransaction
    {
        object GetBandwidthUsageSettings(bool metadata);
        List<ConfigurationItemDto> SaveBandwidthUsageSettings(ConfigurationItemsInputDto settings, int apiUserId);
    }
}
