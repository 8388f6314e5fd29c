using System;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Web.Models.Shared;

namespace BRARENEX.Web.Models.Triggers
{
    /// <summary>
    /// A trigger of an account's notification template: on the event, the template is sent at the
    /// broadcast hour from the start date on. Kept in the store.
    /// </summary>
    public class TriggerModel
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public int TemplateId { get; set; }
        [Required]
        public string EventType { get; set; }
        public TimeSpan? BroadcastSending { get; set; }
        public DateTime? StartDate { get; set; }
    }

    /// <summary>
    /// A list of an account's triggers; the store holds one per template, with its name.
    /// </summary>
    public class TriggersModel : PaginationModel
    {
        public int AccountId { get; set; }
        public int TemplateId { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>
    /// A row of a trigger list.
    /// </summary>
    public class TriggerActionModel
    {
        public int Id { get; set; }
        public string EventType { get; set; }
        public string BroadcastSending { get; set; }
        public string StartDate { get; set; }
    }
}
