/*
 * Support-ticket shapes: search filters, tickets and their counts, responses, categories and
 * attachments. They only hold data. Required marks what model validation insists on, and Key marks
 * the identifying property where one is named.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Models.Ticket
{
    /// <summary>
    /// Adds a Status filter to the inherited recipient search fields.
    /// </summary>
    public class TicketSearchDto : OrganizationExistingRecipientsDto
    {
        public string Status { get; set; }
    }

    /// <summary>
    /// A support ticket of the user who opened it.
    /// </summary>
    public class TicketDto
    {
        public int Id { get; set; }
        public string TicketNumber { get; set; }
        [Required]
        public string Subject { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public int UserId { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Updated is nullable, so a ticket can carry no update time, while Created always holds a
        /// value.
        /// </summary>
        public DateTime? Updated { get; set; }
    }

    public class TicketStatsDto
    {
        public int Total { get; set; }
        public int Open { get; set; }
        public int Closed { get; set; }
    }

    public class TicketResponseDto
    {
        [Key]
        public int TicketResponseId { get; set; }
        public int TicketId { get; set; }
        [Required]
        public string Message { get; set; }
        public int UserId { get; set; }
        public DateTime Created { get; set; }
    }

    public class CategoryDto
    {
        public int Id { get; set; }
        [Required]
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A file of a ticket, its content in base64.
    /// </summary>
    public class AttachmentsDto
    {
        [Key]
        public int AttachmentId { get; set; }
        public int TicketId { get; set; }
        [Required]
        public string FileName { get; set; }
        /// <summary>
        /// Required rejects a null or empty string, so an attachment must carry content.
        /// </summary>
        [Required]
        public string Content { get; set; }
        public DateTime Created { get; set; }
    }
}
