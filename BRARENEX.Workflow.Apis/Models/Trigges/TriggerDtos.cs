using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Trigges
{
    /// <summary>
    /// A trigger: on an event of its entity, run one of the entity's actions.
    /// </summary>
    public class TriggerDto
    {
        [Key]
        public int TriggerId { get; set; }
        [Required]
        public string TriggerName { get; set; }
        [Range(1, int.MaxValue)]
        public int TriggerEntityId { get; set; }
        [Range(1, int.MaxValue)]
        public int TriggerActionId { get; set; }
        /// <summary>
        /// The condition, written with the entity's tags.
        /// </summary>
        public string Condition { get; set; }
        public bool IsActive { get; set; }
        public int OwnerId { get; set; }
    }

    public class TriggerSearchDto
    {
        public string SearchKeyword { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }

    public class TriggerTagsSearchDto
    {
        public string SearchKeyword { get; set; }
    }

    /// <summary>
    /// What a trigger can watch, such as a mailbox.
    /// </summary>
    public class TriggerEntityDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A value of an entity that a trigger's condition can name.
    /// </summary>
    public class TriggerTagDto
    {
        public int Id { get; set; }
        public int TriggerEntityId { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// What a trigger of an entity can do when it fires.
    /// </summary>
    public class TriggerActionDto
    {
        public int Id { get; set; }
        public int TriggerEntityId { get; set; }
        public string Name { get; set; }
    }
}
