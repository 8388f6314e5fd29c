/*
 * Validates Skype response-group workflow and SIP domain requests by chaining rules onto a
 * ValidationResult. Each call returns the result, so the next rule can be appended. Actions that
 * carry a body start from SkypeUserValidator.Body and add an id rule, while list and id-only
 * actions start from a new ValidationResult. ValidateAddWorkflow builds on UpdateSettings, so
 * adding a workflow also gets the name and line-URI rules. Both classes keep no state and expose
 * one shared Instance.
 */
using System.Linq;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Common
{
    /// <summary>
    /// Checks the requests of the response-group workflow actions before they run.
    /// </summary>
    public class SkypeWorkflowValidator
    {
        public static readonly SkypeWorkflowValidator Instance = new SkypeWorkflowValidator();

        public ValidationResult ValidateAddWorkflow(SkypeWorkflowDto input)
        {
            // Runs the settings rules with workflow id 1, then adds the organization and SIP
            // address rules. With a null input the Require conditions hold and RequireSip gets
            // "-@-", so no member of a null body is read.
            return UpdateSettings(1, input).Require(input == null || input.OrganizationId > 0, "OrganizationId", "The organization is required.")
                .RequireSip(input == null ? "-@-" : input.PrimaryUri, "PrimaryUri");
        }

        public ValidationResult List(SkypeWorkflowSearchDto search)
        {
            return new ValidationResult().RequirePaging(search);
        }

        public ValidationResult Id(int workflowId)
        {
            return new ValidationResult().RequireId(workflowId, "workflowId");
        }

        public ValidationResult UpdateStatus(int workflowId, SkypeWorkflowStatusDto dto)
        {
            return SkypeUserValidator.Body(dto).RequireId(workflowId, "workflowId");
        }

        public ValidationResult UpdateSettings(int workflowId, SkypeWorkflowGeneralSettingsDto dto)
        {
            // A null dto gives "-" as the name, so RequireText reads no member. The line URI rule
            // holds for a null or empty LineUri or one starting with "tel:". The match is
            // case-sensitive, so "tel:+15550100" passes and "TEL:+15550100" does not.
            return SkypeUserValidator.Body(dto).RequireId(workflowId, "workflowId").RequireText(dto == null ? "-" : dto.WorkflowName, "WorkflowName")
                .Require(dto == null || string.IsNullOrEmpty(dto.LineUri) || dto.LineUri.StartsWith("tel:"), "LineUri", "The line URI must be a tel: URI.");
        }

        /// <summary>
        /// An IVR asks a question with one to four answers, each under its own key 0-9.
        /// </summary>
        public ValidationResult UpdateIvr(int workflowId, SkypeWorkflowIvrSettingsDto dto)
        {
            var result = SkypeUserValidator.Body(dto).RequireId(workflowId, "workflowId");
            // When the body is missing or the IVR is off, only the body and id rules apply.
            // Otherwise a null Answers list fails the count rule but passes the key rule. Each key
            // must be a single digit and no key may repeat. Answers keyed "1", "2", "1" give two
            // distinct keys for three answers and fail.
            return dto == null || !dto.EnableIvr ? result : result.RequireText(dto.Question, "Question")
                .Require(dto.Answers != null && dto.Answers.Count >= 1 && dto.Answers.Count <= 4, "Answers", "An IVR has one to four answers.")
                .Require(dto.Answers == null || (dto.Answers.All(a => a.DtmfResponse != null && a.DtmfResponse.Length == 1 && char.IsDigit(a.DtmfResponse[0]) && !string.IsNullOrWhiteSpace(a.Queue))
                                                 && dto.Answers.Select(a => a.DtmfResponse).Distinct().Count() == dto.Answers.Count), "DtmfResponse", "Each answer has its own key 0-9 and a queue.");
        }

        public ValidationResult UpdateManagers(int workflowId, SkypeWorkflowManagersSettingsDto dto)
        {
            // Only a null list fails; an empty ManagerIds list passes.
            return SkypeUserValidator.Body(dto).RequireId(workflowId, "workflowId").Require(dto == null || dto.ManagerIds != null, "ManagerIds", "The managers are required.");
        }

        public ValidationResult UpdateMusicOnHold(int workflowId, SkypeWorkflowMusicOnHoldSettingsDto dto)
        {
            // The rule holds when UseDefault is set or MusicFile ends in .wav or .wma, matched
            // case-sensitively. A null file counts as empty and fails unless UseDefault is set.
            return SkypeUserValidator.Body(dto).RequireId(workflowId, "workflowId")
                .Require(dto == null || dto.UseDefault || (dto.MusicFile ?? "").EndsWith(".wav") || (dto.MusicFile ?? "").EndsWith(".wma"), "MusicFile", "Music on hold is the default or a .wav or .wma file.");
        }
    }

    /// <summary>
    /// Checks the requests of the SIP domain actions before they run.
    /// </summary>
    public class SkypeSipDomainValidator
    {
        public static readonly SkypeSipDomainValidator Instance = new SkypeSipDomainValidator();

        public ValidationResult ValidateAddSipDomain(SkypeSipDomainDto input)
        {
            return SkypeUserValidator.Body(input).Require(input == null || input.OrganizationId > 0, "OrganizationId", "The organization is required.")
                .Require(input == null || (input.SIPDomainName ?? "").Contains(".") && !(input.SIPDomainName ?? "").Contains(" ") && !input.SIPDomainName.Contains("@"), "SIPDomainName", "The SIP domain must be a domain name.");
        }

        public ValidationResult ListSipDomains(SkypeSipDomainSearchDto search)
        {
            return new ValidationResult().RequirePaging(search);
        }

        public ValidationResult Id(int sipDomainId)
        {
            return new ValidationResult().RequireId(sipDomainId, "sipDomainId");
        }
    }
}
