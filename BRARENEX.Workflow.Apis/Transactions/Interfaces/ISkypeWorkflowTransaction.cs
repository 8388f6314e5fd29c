/*
 * Declares the response-group workflow contract keyed by workflowId. Creation answers
 * AddUpdateActionResult, the paged listing goes through SkypeWorkflowSearchDto, and each group of
 * settings has its own update answering OperationStatus.
 */
using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Response-group workflows: the panel's record and the workflow on the Skype server.
    /// </summary>
    public interface ISkypeWorkflowTransaction
    {
        AddUpdateActionResult AddSkypeWorkflow(SkypeWorkflowDto input);
        PagedResultDto<SkypeWorkflowDto> ListSkypeWorkflows(SkypeWorkflowSearchDto searchDetails);
        /// <summary>
        /// Details and settings are separate reads: this answers SkypeWorkflowDto, while
        /// GetSkypeWorkflowSettings answers the general settings that UpdateSkypeWorkflowSettings
        /// takes back.
        /// </summary>
        SkypeWorkflowDto GetSkypeWorkflowDetails(int workflowId);
        OperationStatus DeleteSkypeWorkflow(int workflowId);
        SkypeWorkflowGeneralSettingsDto GetSkypeWorkflowSettings(int workflowId);
        /// <summary>
        /// Activation, federation and anonymity share SkypeWorkflowStatusDto, so the method called,
        /// not the DTO type, decides which status changes.
        /// </summary>
        OperationStatus UpdateWorkflowActivationStatus(int workflowId, SkypeWorkflowStatusDto statusDto);
        OperationStatus UpdateWorkflowFederationStatus(int workflowId, SkypeWorkflowStatusDto statusDto);
        OperationStatus UpdateWorkflowAnonymityStatus(int workflowId, SkypeWorkflowStatusDto statusDto);
        OperationStatus UpdateSkypeWorkflowSettings(int workflowId, SkypeWorkflowGeneralSettingsDto settingsDto);
        OperationStatus UpdateWorkflowIvrSettings(int workflowId, SkypeWorkflowIvrSettingsDto ivrDto);
        OperationStatus UpdateSkypeWorkflowManager(int workflowId, SkypeWorkflowManagersSettingsDto managersDto);
        OperationStatus UpdateWorkflowMusicOnHoldSettings(int workflowId, SkypeWorkflowMusicOnHoldSettingsDto musicOnHoldDto);
    }
}
