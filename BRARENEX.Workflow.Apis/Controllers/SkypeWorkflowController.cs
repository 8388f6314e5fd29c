using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Common;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// ValidateRights sits on the class, so every action below is checked, including any action
    /// added later without its own attribute.
    /// </summary>
    [RoutePrefix("skype/workflows")]
    [ValidateRights]
    public class SkypeWorkflowController : BaseController
    {
        /// <summary>
        /// These are assigned only in the constructor, and readonly keeps any action from replacing
        /// them afterwards.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermissionsTransaction;
        private readonly IOrganizationTransaction _organizationTransaction;
        private readonly ISkypeWorkflowTransaction _skypeWorkflowTransaction;
        private readonly ILineUriTransaction _lineUriTransaction;
        private readonly IServersTransaction _serversTransaction;
        private readonly IServerInfoTransaction _serverInfoTransaction;


        /// <summary>
        ///     Initializes a new instance of the <see cref="SkypeWorkflowController" /> class.
        /// </summary>
        /// <param name="userPermTransaction">The user perm transaction.</param>
        /// <param name="orgTransaction">The org transaction.</param>
        /// <param name="skypeWorkflowTransaction">The skype workflow transaction.</param>
        /// <param name="lineUriTransaction">The lineUri transaction.</param>
        /// <param name="serversTransaction">The Servers Transaction</param>
        /// <param name="serverInfoTransaction">The server information Transaction</param>
        public SkypeWorkflowController(IUserPermissionsTransaction userPermTransaction,
            IOrganizationTransaction orgTransaction, ISkypeWorkflowTransaction skypeWorkflowTransaction,
            ILineUriTransaction lineUriTransaction,IServersTransaction serversTransaction,IServerInfoTransaction serverInfoTransaction)
        {
            _userPermissionsTransaction = userPermTransaction;
            _organizationTransaction = orgTransaction;
            _skypeWorkflowTransaction = skypeWorkflowTransaction;
            _lineUriTransaction = lineUriTransaction;
            _serversTransaction = serversTransaction;
            _serverInfoTransaction=serverInfoTransaction;
        }

        /// <summary>
        ///     Add the skype workflow
        /// </summary>
        /// <param name="input">The input</param>
        /// <returns>HTTP Response Message</returns>
        [ValidateModel]
        [Route("")]
        [Audit("SkypeWorkflow", "AddSkypeWorkflow",
            "", "input.WorkflowName")]
        [HttpPost]
        public HttpResponseMessage AddSkypeWorkflow(SkypeWorkflowDto input)
        {
            return ProcessPostRequest(() =>
            {
                var result = _skypeWorkflowTransaction.AddSkypeWorkflow(input);
                return result.Status == AddUpdateActionStatus.Success ? Request.CreateResponse(HttpStatusCode.OK, new { id = result.Id })
                                                                      : GetExceptionResponse(result.Exception);
            }, SkypeWorkflowValidator.Instance.ValidateAddWorkflow(input));
        }
        /// <summary>
        ///     List the skype workflows
        /// </summary>
        /// <param name="searchDetails">searchDetails</param>
        /// <returns>HTTP Response Message</returns>
        [Route("")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage ListSkypeWorkflows([FromUri] SkypeWorkflowSearchDto searchDetails)
        {
            return ProcessGetRequest(() => Request.CreateResponse(HttpStatusCode.OK, _skypeWorkflowTransaction.ListSkypeWorkflows(searchDetails)),
                SkypeWorkflowValidator.Instance.List(searchDetails));
        }
        /// <summary>
        ///     Get Skype Workflow Details
        /// </summary>
        /// <param name="workflowId">Workflow ID</param>
        /// <returns>Returns skype workflow details by workflow ID</returns>
        [Route("{workflowId:int:min(1)}", Name = "GetSkypeWorkflowDetails")]
        [HttpGet]
        public HttpResponseMessage GetSkypeWorkflowDetails(int workflowId)
        {
            return ProcessGetRequest(() => Request.CreateResponse(HttpStatusCode.OK, _skypeWorkflowTransaction.GetSkypeWorkflowDetails(workflowId)),
                SkypeWorkflowValidator.Instance.Id(workflowId));
        }
        /// <summary>
        ///     Delete Skype Workflow Details
        /// </summary>
        /// <param name="workflowId">Workflow ID</param>
        /// <returns>Returns status</returns>
        /// <exception cref="HCWorkflowException">
        ///     Throws exception when skype workflow not exists, add skype workflow failed, occurs
        ///     unknown exception
        /// </exception>
        [Route("{workflowId:int:min(1)}")]
        [Audit("SkypeWorkflow", "DeleteSkypeWorkflow",
            "workflowId", "")]
        [HttpDelete]
        public HttpResponseMessage DeleteSkypeWorkflow(int workflowId)
        {
            return ProcessDeleteRequest(() => StatusResponse(_skypeWorkflowTransaction.DeleteSkypeWorkflow(workflowId)),
                SkypeWorkflowValidator.Instance.Id(workflowId));
        }
        /// <summary>
        ///     Get the skype workflow settings by workflow ID
        /// </summary>
        /// <param name="workflowId">The workflowId</param>
        /// <returns>The skype workflow settings</returns>
        [Route("{workflowId:int:min(1)}/settings", Name = "GetSkypeWorkflowSettings")]
        [HttpGet]
        public HttpResponseMessage GetSkypeWorkflowSettings(int workflowId)
        {
            return ProcessGetRequest(() => Request.CreateResponse(HttpStatusCode.OK, _skypeWorkflowTransaction.GetSkypeWorkflowSettings(workflowId)),
                SkypeWorkflowValidator.Instance.Id(workflowId));
        }
        /// <summary>
        ///     Update the skype workflow activation flag
        /// </summary>
        /// <param name="workflowId">the workflow ID</param>
        /// <param name="workfloeStatusDto">Workflow Status</param>
        [Route("{workflowId:int:min(1)}/activation", Name = "UpdateWorkflowActivationStatus")]
        [Audit("SkypeWorkflow","UpdateWorkflowActivationStatus",
            "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateWorkflowActivationStatus(int workflowId, SkypeWorkflowStatusDto workfloeStatusDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateWorkflowActivationStatus(workflowId, workfloeStatusDto)),
                SkypeWorkflowValidator.Instance.UpdateStatus(workflowId, workfloeStatusDto));
        }
        /// <summary>
        ///     Update the skype workflow federation flag 
        /// </summary>
        /// <param name="workflowId">the workflow ID</param>
        /// <param name="workfloeStatusDto">workflow status flag</param>
        [Route("{workflowId:int:min(1)}/federation", Name = "UpdateWorkflowFederationStatus")]
        [Audit("SkypeWorkflow","UpdateWorkflowFederationStatus",
            "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateWorkflowFederationStatus(int workflowId,SkypeWorkflowStatusDto workfloeStatusDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateWorkflowFederationStatus(workflowId, workfloeStatusDto)),
                SkypeWorkflowValidator.Instance.UpdateStatus(workflowId, workfloeStatusDto));
        }
        /// <summary>
        ///     Update the skype worfklow anonymity flag
        /// </summary>
        /// <param name="workflowId">the workflow ID</param>
        /// <param name="workfloeStatusDto">workflow status flag</param>
        [Route("{workflowId:int:min(1)}/anonymity", Name = "UpdateWorkflowAnonymityStatus")]
        [Audit("SkypeWorkflow","UpdateWorkflowAnonymityStatus", "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateWorkflowAnonymityStatus(int workflowId, SkypeWorkflowStatusDto workfloeStatusDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateWorkflowAnonymityStatus(workflowId, workfloeStatusDto)),
                SkypeWorkflowValidator.Instance.UpdateStatus(workflowId, workfloeStatusDto));
        }
        /// <summary>
        ///     Update the skype workflow settings
        /// </summary>
        /// <param name="workflowId">The workflowId</param>
        /// <param name="skypeWorkflowSettingsDto">The skype workflow general settings</param>
        [Route("{workflowId:int:min(1)}/settings", Name = "UpdateSkypeWorkflowSettings")]
        [Audit("SkypeWorkflow","UpdateSkypeWorkflowSettings",
            "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateSkypeWorkflowSettings(int workflowId,SkypeWorkflowGeneralSettingsDto skypeWorkflowSettingsDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateSkypeWorkflowSettings(workflowId, skypeWorkflowSettingsDto)),
                SkypeWorkflowValidator.Instance.UpdateSettings(workflowId, skypeWorkflowSettingsDto));
        }
        /// <summary>
        ///     Update the skype workflow ivr settings
        /// </summary>
        /// <param name="workflowId">The workflowId</param>
        /// <param name="skypeWorkflowIvrDto">The skype workflow ivr settings</param>
        [Route("{workflowId:int:min(1)}/ivr", Name = "UpdateWorkflowIvrSettings")]
        [Audit("SkypeWorkflow","UpdateWorkflowIvrSettings",
            "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateWorkflowIvrSettings(int workflowId, SkypeWorkflowIvrSettingsDto skypeWorkflowIvrDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateWorkflowIvrSettings(workflowId, skypeWorkflowIvrDto)),
                SkypeWorkflowValidator.Instance.UpdateIvr(workflowId, skypeWorkflowIvrDto));
        }
        /// <summary>
        ///     Update the skype workflow Managers
        /// </summary>
        /// <param name="workflowId">The workflowId</param>
        /// <param name="skypeWorkflowSettingsDto">The skype workflow managers settings</param>
        [Route("{workflowId:int:min(1)}/manager", Name = "UpdateSkypeWorkflowManager")]
        [Audit("SkypeWorkflow","UpdateSkypeWorkflowManager",
            "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateSkypeWorkflowManager(int workflowId, SkypeWorkflowManagersSettingsDto skypeWorkflowSettingsDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateSkypeWorkflowManager(workflowId, skypeWorkflowSettingsDto)),
                SkypeWorkflowValidator.Instance.UpdateManagers(workflowId, skypeWorkflowSettingsDto));
        }
        /// <summary>
        ///     Update the workflow music on hold setting
        /// </summary>
        /// <param name="workflowId">the workflow ID</param>
        /// <param name="skypeWorkflowMusciOnHoldSettingsDto">music on hold setting</param>
        [Route("{workflowId:int:min(1)}/music-on-hold", Name = "UpdateWorkflowMusicOnHoldSettings")]
        [Audit("SkypeWorkflow","UpdateWorkflowMusicOnHoldSettings",
            "workflowId", "")]
        [HttpPut]
        public HttpResponseMessage UpdateWorkflowMusicOnHoldSettings(int workflowId, SkypeWorkflowMusicOnHoldSettingsDto skypeWorkflowMusciOnHoldSettingsDto)
        {
            return ProcessPutRequest(() => StatusResponse(_skypeWorkflowTransaction.UpdateWorkflowMusicOnHoldSettings(workflowId, skypeWorkflowMusciOnHoldSettingsDto)),
                SkypeWorkflowValidator.Instance.UpdateMusicOnHold(workflowId, skypeWorkflowMusciOnHoldSettingsDto));
        }
    }
}
