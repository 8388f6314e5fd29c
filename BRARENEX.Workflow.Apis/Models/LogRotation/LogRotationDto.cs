using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.LogRotation
{
    /// <summary>
    /// How a user's web logs are rotated: how often, and how many old files are kept.
    /// </summary>
    public class LogRotationDto
    {
        public int Id { get; set; }
        [Required]
        [RegularExpression("Daily|Weekly|Monthly")]
        public string Period { get; set; }
        [Range(1, 365)]
        public int KeepFiles { get; set; }
        public bool Compress { get; set; }
        public int OwnerId { get; set; }
    }
}
