/*
 * Stores triggers per owner, each built from a trigger entity and one of that entity's actions.
 * Adding and updating both check that the chosen action belongs to the chosen entity, and both set
 * the owner to the caller. Updating, reading and deleting first look the trigger up by id and
 * owner, so another user's trigger is reported as not found. Entities, their tags and their
 * actions are lookups shared by all users.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Trigges;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Each user's triggers, and the entities, tags and actions they are built from.
    /// </summary>
    public class TriggersTransaction : ITriggersTransaction
    {
        public List<TriggerDto> GetAllTriggers(TriggerSearchDto searchDto, int apiUserId)
        {
            return Search(searchDto.SearchKeyword, apiUserId).Page(searchDto.PageNo, searchDto.PageSize);
        }

        public int GetAllTriggersCount(string searchKeyword, int apiUserId)
        {
            return Search(searchKeyword, apiUserId).Count;
        }

        public TriggerDto AddTrigger(TriggerDto input, int apiUserId)
        {
            CheckEntityAndAction(input);
            input.OwnerId = apiUserId;
            return DataStore.Insert(input);
        }

        public TriggerDto UpdateTrigger(TriggerDto input, int apiUserId)
        {
            // Called only for its exception: it throws NotFound unless the trigger exists and
            // belongs to the caller, before anything is checked or written.
            GetTriggerDetails(input.TriggerId, apiUserId);
            CheckEntityAndAction(input);
            // The owner is set again from the caller, so any OwnerId carried by the input is
            // replaced.
            input.OwnerId = apiUserId;
            DataStore.Update(input);
            return input;
        }

        public TriggerDto GetTriggerDetails(int triggerId, int apiUserId)
        {
            var trigger = DataStore.Find<TriggerDto>(t => t.TriggerId == triggerId && t.OwnerId == apiUserId);
            if (trigger == null)
            {
                throw new SystemLevelException("Trigger not found.", ErrorCodes.NotFound);
            }
            return trigger;
        }

        public TriggerDto DeleteTrigger(int triggerId, int apiUserId)
        {
            // The lookup checks ownership and also keeps the trigger, so it can be returned after
            // the delete.
            var trigger = GetTriggerDetails(triggerId, apiUserId);
            DataStore.Delete<TriggerDto>(triggerId);
            return trigger;
        }

        public List<TriggerEntityDto> GetAllTriggerEntites()
        {
            return DataStore.All<TriggerEntityDto>();
        }

        public List<TriggerTagDto> GetTriggerEntityTags(int triggerEntityId, TriggerTagsSearchDto searchDto)
        {
            // A null searchDto gives a null keyword. A tag is kept when either its Tag or its
            // Description matches.
            var keyword = searchDto == null ? null : searchDto.SearchKeyword;
            return DataStore.Where<TriggerTagDto>(t => t.TriggerEntityId == triggerEntityId
                                                      && (t.Tag.Matches(keyword) || t.Description.Matches(keyword)));
        }

        public List<TriggerActionDto> GetTriggerEntityActions(int triggerEntityId)
        {
            return DataStore.Where<TriggerActionDto>(a => a.TriggerEntityId == triggerEntityId);
        }

        private static List<TriggerDto> Search(string keyword, int apiUserId)
        {
            return DataStore.Where<TriggerDto>(t => t.OwnerId == apiUserId && t.TriggerName.Matches(keyword))
                .OrderBy(t => t.TriggerId).ToList();
        }

        private static void CheckEntityAndAction(TriggerDto input)
        {
            // This needs an action row whose Id is the input's TriggerActionId and whose
            // TriggerEntityId is the input's entity. For example, with action 5 and entity 2, an
            // action 5 that belongs to entity 3 is refused with InvalidData.
            if (DataStore.Find<TriggerActionDto>(a => a.Id == input.TriggerActionId && a.TriggerEntityId == input.TriggerEntityId) == null)
            {
                throw new SystemLevelException("The action is not one of the trigger entity's actions.", ErrorCodes.InvalidData);
            }
        }
    }
}
