/*
 * Keeps response-group workflows in DataStore and mirrors each one, whole, on the Skype server.
 * AddSkypeWorkflow sends a workflow with the New verb. Every later update goes through Change,
 * which loads the record, applies a delegate, resends the full workflow with the Set verb through
 * Send, and only then stores it. Because Send builds every parameter from the record, each update
 * pushes all settings, not just the changed one. CheckName keeps names unique within an
 * organization, and primary URIs share one namespace with Skype users through
 * SkypeUserTransaction.SkypeSipAddressTaken.
 */
using System;
using System.Linq;
using BRARENEX.Common.ActionResultTransformer;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Response-group workflows of Skype organizations: kept in the store and, with all their
    /// settings, on the Skype server (known there by sip:primary URI).
    /// </summary>
    public class SkypeWorkflowTransaction : ISkypeWorkflowTransaction
    {
        /// <summary>
        /// The primary URI is on a SIP domain of the organization and no other user's or
        /// workflow's; the name is the organization's only workflow of that name.
        /// </summary>
        public AddUpdateActionResult AddSkypeWorkflow(SkypeWorkflowDto input)
        {
            return AddUpdateActionResult.Of(() =>
            {
                var organization = Organizations.Find(input.OrganizationId, null);
                SkypeSipDomainTransaction.CheckAddress(organization, input.PrimaryUri);
                if (SkypeUserTransaction.SkypeSipAddressTaken(input.PrimaryUri))
                {
                    throw new SystemLevelException("The primary URI is taken.", ErrorCodes.AlreadyExist);
                }
                // Id is cleared before CheckName, whose check skips the workflow's own Id, so a
                // caller-supplied Id cannot hide an existing workflow of the same name.
                input.Id = 0;
                CheckName(input, input.WorkflowName);
                // Send enumerates Managers, so the list must be non-null before the first send; a
                // new workflow starts without managers.
                input.Managers = new System.Collections.Generic.List<string>();
                // The server command runs before the insert, so a failing New leaves no record.
                Send(input, "New");
                return DataStore.Insert(input).Id;
            });
        }

        public PagedResultDto<SkypeWorkflowDto> ListSkypeWorkflows(SkypeWorkflowSearchDto searchDetails)
        {
            // OrganizationId 0 lists workflows of all organizations; the term is matched against
            // both the name and the primary URI.
            return QueryExtensions.Paged(DataStore.Where<SkypeWorkflowDto>(w => (searchDetails.OrganizationId == 0 || w.OrganizationId == searchDetails.OrganizationId)
                                                                                && (w.WorkflowName.Matches(searchDetails.SearchTerm) || w.PrimaryUri.Matches(searchDetails.SearchTerm))), searchDetails);
        }

        public SkypeWorkflowDto GetSkypeWorkflowDetails(int workflowId)
        {
            var workflow = DataStore.Find<SkypeWorkflowDto>(workflowId);
            ExceptionFactory.ThrowIfNull(workflow, "Skype workflow not found.");
            return workflow;
        }

        public OperationStatus DeleteSkypeWorkflow(int workflowId)
        {
            return OperationStatus.Of(() =>
            {
                var workflow = GetSkypeWorkflowDetails(workflowId);
                // The workflow is removed from the server first, and the record is deleted only if
                // that call returns.
                ManagedServers.Run(ManagedServers.Skype, "Remove-CsRgsWorkflow", new { Identity = "sip:" + workflow.PrimaryUri });
                DataStore.Delete<SkypeWorkflowDto>(workflowId);
            });
        }

        public SkypeWorkflowGeneralSettingsDto GetSkypeWorkflowSettings(int workflowId)
        {
            // A JSON round trip copies the stored workflow's same-named properties into the
            // settings DTO; the others are dropped.
            return JsonConvert.DeserializeObject<SkypeWorkflowGeneralSettingsDto>(JsonConvert.SerializeObject(GetSkypeWorkflowDetails(workflowId)));
        }

        public OperationStatus UpdateWorkflowActivationStatus(int workflowId, SkypeWorkflowStatusDto statusDto)
        {
            // Each status update resends the whole workflow with Set, not only the changed flag.
            return Change(workflowId, w => w.Active = statusDto.Status);
        }

        public OperationStatus UpdateWorkflowFederationStatus(int workflowId, SkypeWorkflowStatusDto statusDto)
        {
            return Change(workflowId, w => w.EnabledForFederation = statusDto.Status);
        }

        public OperationStatus UpdateWorkflowAnonymityStatus(int workflowId, SkypeWorkflowStatusDto statusDto)
        {
            return Change(workflowId, w => w.Anonymous = statusDto.Status);
        }

        public OperationStatus UpdateSkypeWorkflowSettings(int workflowId, SkypeWorkflowGeneralSettingsDto settingsDto)
        {
            return Change(workflowId, w =>
            {
                // The new name is checked before it is copied in, skipping this workflow's own
                // record, so keeping the current name is allowed.
                CheckName(w, settingsDto.WorkflowName);
                // Every property serialized from settingsDto, nulls included under Json.NET's
                // default settings, overwrites the same-named property of the stored workflow.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(settingsDto), w);
            });
        }

        public OperationStatus UpdateWorkflowIvrSettings(int workflowId, SkypeWorkflowIvrSettingsDto ivrDto)
        {
            return Change(workflowId, w => w.Ivr = ivrDto);
        }

        /// <summary>
        /// The managers are Skype users of the workflow's organization.
        /// </summary>
        public OperationStatus UpdateSkypeWorkflowManager(int workflowId, SkypeWorkflowManagersSettingsDto managersDto)
        {
            // Duplicate ids are dropped first. Each remaining id must be a Skype user of the
            // workflow's organization, and the stored list holds their SIP addresses. One bad id
            // throws inside Change, so nothing is sent or stored. For example, ids 5, 5, 9 give
            // two lookups.
            return Change(workflowId, w => w.Managers = managersDto.ManagerIds.Distinct().Select(id =>
            {
                var manager = DataStore.Find<SkypeUserDto>(u => u.Id == id && u.OrganizationId == w.OrganizationId);
                ExceptionFactory.ThrowIfNull(manager, "Skype user " + id + " is not of the workflow's organization.");
                return manager.SipAddress;
            }).ToList());
        }

        public OperationStatus UpdateWorkflowMusicOnHoldSettings(int workflowId, SkypeWorkflowMusicOnHoldSettingsDto musicOnHoldDto)
        {
            return Change(workflowId, w => w.MusicOnHold = musicOnHoldDto);
        }

        private static void CheckName(SkypeWorkflowDto workflow, string name)
        {
            // Names clash only within one organization, and the workflow's own Id is skipped.
            if (DataStore.Find<SkypeWorkflowDto>(w => w.Id != workflow.Id && w.OrganizationId == workflow.OrganizationId && SkypeSipDomainTransaction.Same(w.WorkflowName, name)) != null)
            {
                throw new SystemLevelException("The organization has a workflow of that name.", ErrorCodes.AlreadyExist);
            }
        }

        private OperationStatus Change(int workflowId, Action<SkypeWorkflowDto> change)
        {
            return OperationStatus.Of(() =>
            {
                var workflow = GetSkypeWorkflowDetails(workflowId);
                change(workflow);
                // Send comes before Update, so the store changes only after the server has
                // accepted the full workflow.
                Send(workflow, "Set");
                DataStore.Update(workflow);
            });
        }

        /// <summary>
        /// Sends the workflow, with all it holds, to the Skype server as the verb's command.
        /// </summary>
        private static void Send(SkypeWorkflowDto workflow, string verb)
        {
            // The verb picks the command: New-CsRgsWorkflow on add, Set-CsRgsWorkflow on change.
            // The organization is looked up on every send for its SystemName.
            var musicOnHold = workflow.MusicOnHold;
            // The IVR settings go as DefaultAction only when they exist and are enabled. A custom
            // music file goes only when music settings exist and UseDefault is false. Otherwise
            // both are sent as null.
            ManagedServers.Run(ManagedServers.Skype, verb + "-CsRgsWorkflow", new
            {
                Identity = "sip:" + workflow.PrimaryUri,
                Organization = Organizations.Find(workflow.OrganizationId, null).SystemName,
                Name = workflow.WorkflowName,
                workflow.Description,
                workflow.DisplayNumber,
                workflow.LineUri,
                workflow.Language,
                workflow.TimeZone,
                workflow.Active,
                workflow.EnabledForFederation,
                workflow.Anonymous,
                Managers = workflow.Managers.Select(m => "sip:" + m).ToList(),
                DefaultAction = workflow.Ivr != null && workflow.Ivr.EnableIvr ? workflow.Ivr : null,
                CustomMusicOnHoldFile = musicOnHold == null || musicOnHold.UseDefault ? null : musicOnHold.MusicFile
            });
        }
    }
}
