/*
 * Stores tickets, their replies and attachments, and ticket categories in DataStore. Visibility is
 * scoped through Reached: a null conditionalApiUserId sees every ticket, and any other value sees
 * only that user's. Every ticket-level read or write first goes through GetTicketDetail, so a
 * ticket outside the caller's reach behaves as missing. Category writes require an administrator
 * through ConfigurationItems.RequireAdministrator, while category reads are open to all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Ticket;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Tickets, replies, attachments and categories as store records.
    /// </summary>
    public class TicketTransaction : ITicketTransaction
    {
        /// <summary>
        /// These are the status values set on new tickets and counted by GetAllStats; UpdateTicket
        /// accepts any other status text.
        /// </summary>
        private const string Open = "Open";
        private const string Closed = "Closed";

        public TicketStatsDto GetAllStats(int? conditionalApiUserId)
        {
            var tickets = Reached(conditionalApiUserId);
            // Total counts every reached ticket, so tickets with any other status make it exceed
            // Open plus Closed.
            return new TicketStatsDto { Total = tickets.Count, Open = tickets.Count(t => t.Status == Open), Closed = tickets.Count(t => t.Status == Closed) };
        }

        public PagedResultDto<TicketDto> GetAllTickets(TicketSearchDto input, int? conditionalApiUserId)
        {
            // A null or empty Status filter matches every status.
            return QueryExtensions.Paged(Reached(conditionalApiUserId).Where(t => (t.Subject.Matches(input.SearchTerm) || t.TicketNumber.Matches(input.SearchTerm))
                && (string.IsNullOrEmpty(input.Status) || t.Status == input.Status)).ToList(), input);
        }

        public TicketDto GetTicketDetail(int ticketId, int? conditionalApiUserId)
        {
            // A ticket that exists but belongs to another user gives the same NotFound as a
            // missing one.
            var ticket = Reached(conditionalApiUserId).FirstOrDefault(t => t.Id == ticketId);
            if (ticket == null)
            {
                throw new SystemLevelException("Ticket not found.", ErrorCodes.NotFound);
            }
            return ticket;
        }

        /// <summary>
        /// Deletes the ticket with its replies and attachments.
        /// </summary>
        public void DeleteTicket(int ticketId, int? conditionalApiUserId)
        {
            // Called only for its check, which throws before anything is deleted when the ticket
            // is out of reach. Replies and attachments are deleted before the ticket.
            GetTicketDetail(ticketId, conditionalApiUserId);
            DataStore.Delete<TicketResponseDto>(r => r.TicketId == ticketId);
            DataStore.Delete<AttachmentsDto>(a => a.TicketId == ticketId);
            DataStore.Delete<TicketDto>(ticketId);
        }

        /// <summary>
        /// Opens the ticket for the user under the next number, in a category that exists.
        /// </summary>
        public TicketDto AddTicket(TicketDto input, int apiUserId)
        {
            // CategoryId 0 means no category; any other value must name an existing category,
            // which GetCategoryDetail checks.
            if (input.CategoryId != 0)
            {
                GetCategoryDetail(input.CategoryId);
            }
            // Owner, status and timestamps are set here, overwriting whatever the request carried.
            input.UserId = apiUserId;
            input.Status = Open;
            input.Created = DateTime.UtcNow;
            input.Updated = null;
            DataStore.Insert(input);
            // Built from input.Id after the insert, which is why the record is written twice. Id
            // 42 gives TKT-000042, and D6 only pads, so Id 1234567 gives TKT-1234567.
            input.TicketNumber = "TKT-" + input.Id.ToString("D6");
            DataStore.Update(input);
            return input;
        }

        public TicketDto UpdateTicket(int ticketId, TicketDto input, int? conditionalApiUserId)
        {
            var ticket = GetTicketDetail(ticketId, conditionalApiUserId);
            if (input.CategoryId != 0)
            {
                GetCategoryDetail(input.CategoryId);
            }
            // Null fields and CategoryId 0 keep the stored values, so a request can change just a
            // subset. Status is taken as given and is not limited to Open or Closed.
            ticket.Subject = input.Subject ?? ticket.Subject;
            ticket.Description = input.Description ?? ticket.Description;
            ticket.Priority = input.Priority ?? ticket.Priority;
            ticket.Status = input.Status ?? ticket.Status;
            ticket.CategoryId = input.CategoryId == 0 ? ticket.CategoryId : input.CategoryId;
            ticket.Updated = DateTime.UtcNow;
            DataStore.Update(ticket);
            return ticket;
        }

        public TicketResponseDto ReplyTicket(int ticketId, TicketResponseDto input, int apiUserId, int? conditionalApiUserId)
        {
            var ticket = GetTicketDetail(ticketId, conditionalApiUserId);
            input.TicketId = ticketId;
            input.UserId = apiUserId;
            input.Created = DateTime.UtcNow;
            // A reply moves the ticket's Updated time to the reply's creation time, and the ticket
            // is stored before the reply is inserted.
            ticket.Updated = input.Created;
            DataStore.Update(ticket);
            return DataStore.Insert(input);
        }

        public List<TicketResponseDto> GetTicketReply(int ticketId, int? conditionalApiUserId)
        {
            GetTicketDetail(ticketId, conditionalApiUserId);
            return DataStore.Where<TicketResponseDto>(r => r.TicketId == ticketId);
        }

        public CategoryDto AddCategory(CategoryDto input, int apiUserId)
        {
            // The administrator check runs before the insert.
            ConfigurationItems.RequireAdministrator(apiUserId);
            return DataStore.Insert(input);
        }

        public void DeleteCategory(int categoryId, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            // Delete reports whether a record was removed; false becomes NotFound.
            if (!DataStore.Delete<CategoryDto>(categoryId))
            {
                throw new SystemLevelException("Category not found.", ErrorCodes.NotFound);
            }
        }

        public List<CategoryDto> GetAllCategory()
        {
            return DataStore.All<CategoryDto>();
        }

        public CategoryDto GetCategoryDetail(int categoryId)
        {
            return QueryExtensions.Found(DataStore.Find<CategoryDto>(categoryId), "Category");
        }

        public CategoryDto UpdateCategory(int categoryId, CategoryDto input, int apiUserId)
        {
            ConfigurationItems.RequireAdministrator(apiUserId);
            // The category is checked for existence, then the request is stored under that Id,
            // replacing the whole category.
            GetCategoryDetail(categoryId);
            input.Id = categoryId;
            DataStore.Update(input);
            return input;
        }

        public AttachmentsDto AddTicketAttachment(int ticketId, AttachmentsDto input, int? conditionalApiUserId)
        {
            // Only a reachable ticket accepts an attachment; the ticket Id and creation time
            // overwrite the request's values.
            GetTicketDetail(ticketId, conditionalApiUserId);
            input.TicketId = ticketId;
            input.Created = DateTime.UtcNow;
            return DataStore.Insert(input);
        }

        public List<AttachmentsDto> GetAllAttachments(int ticketId, int? conditionalApiUserId)
        {
            GetTicketDetail(ticketId, conditionalApiUserId);
            return DataStore.Where<AttachmentsDto>(a => a.TicketId == ticketId);
        }

        public AttachmentsDto GetAttachmentDetail(int ticketId, int attachmentId, int? conditionalApiUserId)
        {
            // Searched among this ticket's attachments only, so the Id of another ticket's
            // attachment gives NotFound here.
            var attachment = GetAllAttachments(ticketId, conditionalApiUserId).FirstOrDefault(a => a.AttachmentId == attachmentId);
            if (attachment == null)
            {
                throw new SystemLevelException("Attachment not found.", ErrorCodes.NotFound);
            }
            return attachment;
        }

        /// <summary>
        /// The tickets of the user; all for an administrator.
        /// </summary>
        private static List<TicketDto> Reached(int? conditionalApiUserId)
        {
            // Null sees every ticket; any other value sees only tickets whose UserId equals it.
            return DataStore.Where<TicketDto>(t => conditionalApiUserId == null || t.UserId == conditionalApiUserId);
        }
    }
}
