/*
 * Handles triggers under exchange/triggers: listing with a count, adding, updating, reading and
 * deleting one trigger by id, and lookups of trigger entities and of one entity's tags and
 * actions. The trigger actions pass ApiUserId from the base controller to the triggers
 * transaction. The entity, tag and action lookups pass no user id. Every result goes back with
 * status 200.
 */
namespace BRARENEX.Workflow.Apis.Controllers
{
    using System.Net;
    using System.Net.Http;
    using Attributes.Filters;
    using Models.Trigges;

    using System.Web.Http;
    using Transactions.Interfaces;

    [RoutePrefix("exchange/triggers")]
    [ValidateRights]
    public class TriggersController : BaseController
    {
        private readonly IUserPermissionsTransaction userPermTransaction;
        private readonly ITriggersTransaction triggersTransaction;
        public TriggersController(ITriggersTransaction triggersTransaction,IUserPermissionsTransaction userPermTransaction)
        {
            this.triggersTransaction = triggersTransaction;
            this.userPermTransaction = userPermTransaction;
        }

        [HttpGet]
        [Route("")]
        public HttpResponseMessage GetAllTriggers([FromUri] TriggerSearchDto searchDto)
        {
            var triggersList = triggersTransaction.GetAllTriggers(searchDto, ApiUserId);
            // The count is computed from SearchKeyword alone and returned as TriggersCount next to
            // TriggersList, so other search criteria affect the list but not the count.
            var totalTriggerCount = triggersTransaction.GetAllTriggersCount(searchDto.SearchKeyword, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK,
                (new {TriggersList = triggersList, TriggersCount = totalTriggerCount}));
        }

        [HttpPost]
        [Route("")]
        [ValidateModel]
        [Audit("Triggers", "AddTrigger", "", "input.TriggerName")]
        public HttpResponseMessage AddTrigger(TriggerDto input)
        {
            var trigger = triggersTransaction.AddTrigger(input, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, trigger);
        }

        [HttpPut]
        [Route("{triggerId:int:min(1)}")]
        [ValidateModel]
        [Audit("Triggers", "UpdateTrigger", "input.TriggerId", "")]
        public HttpResponseMessage UpdateTrigger(int triggerId, TriggerDto input)
        {
            // The route names the trigger; the audit reads its id from input.TriggerId.
            input.TriggerId = triggerId;
            // Because of the assignment above, any id sent in the body is overwritten, so the
            // route id decides which trigger is updated.
            var trigger = triggersTransaction.UpdateTrigger(input, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, trigger);
        }

        [HttpGet]
        [Route("{triggerId:int:min(1)}", Name = "GetTriggerDetails")]
        public HttpResponseMessage GetTriggerDetails(int triggerId)
        {
            // Ids below 1 or non-numeric never reach this call because of the min(1) route
            // constraint. The route name GetTriggerDetails lets links to a trigger be built by
            // name.
            var trigger = triggersTransaction.GetTriggerDetails(triggerId, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, trigger);
        }
        /// <summary>
        /// Delete uses the same id route as the read above, told apart only by the verb, and
        /// returns the transaction's result as the body.
        /// </summary>
        [HttpDelete]
        [Route("{triggerId:int:min(1)}")]
        [Audit("Triggers", "DeleteTrigger", "triggerId", "")]
        public HttpResponseMessage DeleteTrigger(int triggerId)
        {
            var trigger = triggersTransaction.DeleteTrigger(triggerId, ApiUserId);
            return Request.CreateResponse(HttpStatusCode.OK, trigger);
        }

        [HttpGet]
        [Route("entities")]
        public HttpResponseMessage GetAllTriggerEntities()
        {
            // The entity list does not depend on the caller, since no user id is passed.
            var entities = triggersTransaction.GetAllTriggerEntites();
            return Request.CreateResponse(HttpStatusCode.OK, entities);
        }

        [HttpGet]
        [Route("tags/{triggerEntityId:int:min(1)}")]
        public HttpResponseMessage GetTriggerTags(int triggerEntityId, [FromUri] TriggerTagsSearchDto searchDto)
        {
            // The entity id from the route and the query-string search options both go to the tag
            // lookup, but no user id does.
            var tags = triggersTransaction.GetTriggerEntityTags(triggerEntityId, searchDto);
            return Request.CreateResponse(HttpStatusCode.OK, tags);
        }

        [HttpGet]
        [Route("actions/{triggerEntityId:int:min(1)}")]
        public HttpResponseMessage GetTriggerActions(int triggerEntityId, [FromUri] TriggerSearchDto searchDto)
        {
            var actions = triggersTransaction.GetTriggerEntityActions(triggerEntityId);
            return Request.CreateResponse(HttpStatusCode.OK, actions);
        }
    }
}
