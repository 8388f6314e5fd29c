using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Amazon
{
    /// <summary>
    /// The registrant's Amazon account and the keys to read it with; ignoreCache reads it afresh.
    /// </summary>
    public class AmazonDto
    {
        [Range(1, int.MaxValue)]
        public int RegistrantId { get; set; }
        [Required]
        public string AmazonAct { get; set; }
        [Required]
        public string AmazonKey { get; set; }
        [Required]
        public string AmazonSecret { get; set; }
        public bool ignoreCache { get; set; }
        public string Action { get; set; }
    }
}
