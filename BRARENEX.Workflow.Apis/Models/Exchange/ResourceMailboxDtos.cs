using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Exchange
{
    /// <summary>
    /// A new room or equipment mailbox: its account name, display name and type.
    /// </summary>
    public class ExchangeResourceMailboxDto
    {
        [Required]
        public string Alias { get; set; }
        [Required]
        public string DisplayName { get; set; }
        /// <summary>
        /// Room or Equipment.
        /// </summary>
        [Required]
        public string ResourceType { get; set; }
    }

    public class ExchangeResourceMailboxSearchDto : ExgMailboxSearchDto
    {
    }

    /// <summary>
    /// How the resource takes bookings, named as Exchange's calendar processing names it.
    /// </summary>
    public class ResourceMailboxPropertiesDto
    {
        [RegularExpression("^(AutoAccept|AutoUpdate|None)$")]
        public string AutomateProcessing { get; set; }
        [Range(0, 1080)]
        public int BookingWindowInDays { get; set; }
        [Range(0, int.MaxValue)]
        public int MaximumDurationInMinutes { get; set; }
        public bool AllowConflicts { get; set; }
        public bool AllBookInPolicy { get; set; }
        public bool AllRequestInPolicy { get; set; }
        public bool AllRequestOutOfPolicy { get; set; }
    }
}
