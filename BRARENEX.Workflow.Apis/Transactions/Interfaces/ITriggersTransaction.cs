/*
 * Declares triggers for an apiUserId, covering listing with a separate count, add, update, details
 * and delete. It also covers the trigger entities with their tags and actions, which take no user.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Trigges;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ITriggersTransaction
    {
        List<TriggerDto> GetAllTriggers(TriggerSearchDto searchDto, int apiUserId);
        int GetAllTriggersCount(string searchKeyword, int apiUserId);
        TriggerDto AddTrigger(TriggerDto input, int apiUserId);
        TriggerDto UpdateTrigger(TriggerDto input, int apiUserId);
        TriggerDto GetTriggerDetails(int triggerId, int apiUserId);
        /// <summary>
        /// Deleting answers a TriggerDto rather than nothing.
        /// </summary>
        TriggerDto DeleteTrigger(int triggerId, int apiUserId);
        List<TriggerEntityDto> GetAllTriggerEntites();
        List<TriggerTagDto> GetTriggerEntityTags(int triggerEntityId, TriggerTagsSearchDto searchDto);
        List<TriggerActionDto> GetTriggerEntityActions(int triggerEntityId);
    }
}
