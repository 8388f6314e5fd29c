using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Skype
{
    /// <summary>
    /// A response-group workflow of an organization with its settings; the input of a new one.
    /// Its primary URI (name@domain) is on one of the organization's SIP domains.
    /// </summary>
    public class SkypeWorkflowDto : SkypeWorkflowGeneralSettingsDto
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string PrimaryUri { get; set; }
        public bool Active { get; set; }
        public bool EnabledForFederation { get; set; }
        public bool Anonymous { get; set; }
        public SkypeWorkflowIvrSettingsDto Ivr { get; set; }
        public List<string> Managers { get; set; } = new List<string>();
        public SkypeWorkflowMusicOnHoldSettingsDto MusicOnHold { get; set; }
    }

    public class SkypeWorkflowSearchDto : OrganizationExistingRecipientsDto
    {
        [Range(0, int.MaxValue)]
        public int OrganizationId { get; set; }
    }

    public class SkypeWorkflowGeneralSettingsDto
    {
        public string WorkflowName { get; set; }
        public string Description { get; set; }
        public string DisplayNumber { get; set; }
        public string LineUri { get; set; }
        public string Language { get; set; }
        public string TimeZone { get; set; }
    }

    public class SkypeWorkflowStatusDto
    {
        public bool Status { get; set; }
    }

    /// <summary>
    /// The interactive voice response: a question and up to four answers, each a key (0-9) and the
    /// queue it leads to.
    /// </summary>
    public class SkypeWorkflowIvrSettingsDto
    {
        public bool EnableIvr { get; set; }
        public string Question { get; set; }
        public List<SkypeWorkflowIvrAnswerDto> Answers { get; set; } = new List<SkypeWorkflowIvrAnswerDto>();
    }

    public class SkypeWorkflowIvrAnswerDto
    {
        public string DtmfResponse { get; set; }
        public string VoiceResponse { get; set; }
        public string Queue { get; set; }
    }

    /// <summary>
    /// The Skype users of the organization who manage the workflow.
    /// </summary>
    public class SkypeWorkflowManagersSettingsDto
    {
        public List<int> ManagerIds { get; set; } = new List<int>();
    }

    public class SkypeWorkflowMusicOnHoldSettingsDto
    {
        public bool UseDefault { get; set; }
        public string MusicFile { get; set; }
    }
}
