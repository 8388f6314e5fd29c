/*
 * Declares ticket statistics, paged search, details, updates, deletion, replies and attachments,
 * each taking conditionalApiUserId, and ticket categories, which take no such scope.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Ticket;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Support tickets, their replies and attachments, and ticket categories. A user reaches its
    /// own tickets, an administrator (null conditional user) all; another's ticket is NotFound.
    /// </summary>
    public interface ITicketTransaction
    {
        TicketStatsDto GetAllStats(int? conditionalApiUserId);
        PagedResultDto<TicketDto> GetAllTickets(TicketSearchDto input, int? conditionalApiUserId);
        TicketDto GetTicketDetail(int ticketId, int? conditionalApiUserId);
        void DeleteTicket(int ticketId, int? conditionalApiUserId);
        /// <summary>
        /// Creating takes a plain int apiUserId, not the nullable conditional id.
        /// </summary>
        TicketDto AddTicket(TicketDto input, int apiUserId);
        TicketDto UpdateTicket(int ticketId, TicketDto input, int? conditionalApiUserId);
        /// <summary>
        /// Replying takes both the plain apiUserId and the conditional one.
        /// </summary>
        TicketResponseDto ReplyTicket(int ticketId, TicketResponseDto input, int apiUserId, int? conditionalApiUserId);
        List<TicketResponseDto> GetTicketReply(int ticketId, int? conditionalApiUserId);
        CategoryDto AddCategory(CategoryDto input, int apiUserId);
        /// <summary>
        /// Category changes take apiUserId; category reads take no user at all.
        /// </summary>
        void DeleteCategory(int categoryId, int apiUserId);
        List<CategoryDto> GetAllCategory();
        CategoryDto GetCategoryDetail(int categoryId);
        CategoryDto UpdateCategory(int categoryId, CategoryDto input, int apiUserId);
        AttachmentsDto AddTicketAttachment(int ticketId, AttachmentsDto input, int? conditionalApiUserId);
        List<AttachmentsDto> GetAllAttachments(int ticketId, int? conditionalApiUserId);
        /// <summary>
        /// An attachment is addressed by ticketId and attachmentId together.
        /// </summary>
        AttachmentsDto GetAttachmentDetail(int ticketId, int attachmentId, int? conditionalApiUserId);
    }
}
