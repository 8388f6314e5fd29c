/*
 * Exposes HTTP endpoints for support tickets, their replies, attachments and categories, with each
 * action delegating to the ticket transaction and wrapping the result in Ok. Ticket reads,
 * updates, deletes and attachment calls pass ConditionalApiUserId, creating a ticket and every
 * category change pass ApiUserId, and ReplyTicket passes both. Adding a ticket or a reply also
 * looks up the ticket owner's email through the user transaction and sends a mail through the
 * email helper after the data call has returned. Category endpoints use rooted routes, so they sit
 * under panel-conf rather than under tickets.
 */
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Common;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Common;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.Ticket;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [RoutePrefix("tickets")]
    [ValidateRights]
    public class TicketsController : BaseController
    {
        private readonly IUserPermissionsTransaction _userPermisionsTransaction;
        private readonly ITicketTransaction _ticketsTransaction;
        private readonly IEmailHelperTransaction _emailHelperTransaction;
        private readonly IUserTransaction _userTransaction;

        /// <summary>
        /// Stores the four injected transactions; this class adds no other per-request state.
        /// </summary>
        public TicketsController(IUserPermissionsTransaction userPermTransaction, ITicketTransaction ticketsTransaction,
            IEmailHelperTransaction emailHelperTransaction, IUserTransaction userTransaction)
        {
            _userPermisionsTransaction = userPermTransaction;
            _ticketsTransaction = ticketsTransaction;
            _emailHelperTransaction = emailHelperTransaction;
            _userTransaction = userTransaction;
        }

        #region Summary/Stats

        /// <summary>
        /// Resolves to GET tickets/summary; this literal segment cannot clash with the id routes,
        /// which only match integers.
        /// </summary>
        [Route("summary")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllStats()
        {
            return Ok(_ticketsTransaction.GetAllStats(ConditionalApiUserId));
        }

        #endregion

        #region Tickets        

        /// <summary>
        /// The empty template maps to the prefix itself, GET tickets, and FromUri binds
        /// query-string parameters onto TicketSearchDto properties by name.
        /// </summary>
        [Route("")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllTickets([FromUri] TicketSearchDto input)
        {
            return Ok(_ticketsTransaction.GetAllTickets(input, ConditionalApiUserId));
        }

        /// <summary>
        /// The int:min(1) constraint means tickets/0 or tickets/abc match no route, so any ticketId
        /// reaching this method is at least 1.
        /// </summary>
        [Route("{ticketId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetTicketDetail(int ticketId)
        {
            return Ok(_ticketsTransaction.GetTicketDetail(ticketId, ConditionalApiUserId));
        }

        /// <summary>
        /// Shares its URL with the GET and PUT actions; the verb attribute alone decides which
        /// action runs.
        /// </summary>
        [Route("{ticketId:int:min(1)}")]
        [HttpDelete]
        [Audit("Tickets", "DeleteTicket", "ticketId","")]
        public HttpResponseMessage DeleteTicket(int ticketId)
        {
            _ticketsTransaction.DeleteTicket(ticketId, ConditionalApiUserId);
            return Ok();
        }

        [Route("")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "AddTicket", "", "input.Subject")]
        public HttpResponseMessage AddTicket(TicketDto input)
        {
            // The ticket is stored first so the returned object can supply TicketNumber, Subject
            // and the owner's UserId for the mail.
            var ticket = _ticketsTransaction.AddTicket(input, ApiUserId);
            // The recipient is found through a separate user lookup on ticket.UserId, and the body
            // is the fixed text followed by a blank line (two CRLF pairs) and the description.
            _emailHelperTransaction.SendTicketMail(_userTransaction.GetUserDetails(ticket.UserId).Email, ticket.TicketNumber, ticket.Subject,
                "Your ticket is open:\r\n\r\n" + ticket.Description);
            return Ok(ticket);
        }

        [Route("{ticketId:int:min(1)}")]
        [HttpPut]
        [Audit("Tickets", "UpdateTicket", "", "input.TicketNumber")]
        public HttpResponseMessage UpdateTicket(int ticketId, TicketDto input)
        {
            return Ok(_ticketsTransaction.UpdateTicket(ticketId, input, ConditionalApiUserId));
        }


        #endregion

        #region Ticket Replies

        [Route("{ticketId:int:min(1)}/replies")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "ReplyTicket","input.TicketResponseId", "")]
        public HttpResponseMessage ReplyTicket(int ticketId, TicketResponseDto input)
        {
            // The reply is saved before the ticket is reread, and the reread supplies the owner,
            // number and subject used in the mail.
            var reply = _ticketsTransaction.ReplyTicket(ticketId, input, ApiUserId, ConditionalApiUserId);
            var ticket = _ticketsTransaction.GetTicketDetail(ticketId, ConditionalApiUserId);
            // The mail targets the ticket owner's address, not the replying ApiUserId, so the
            // owner is notified even when someone else answers.
            _emailHelperTransaction.SendTicketMail(_userTransaction.GetUserDetails(ticket.UserId).Email, ticket.TicketNumber, ticket.Subject,
                "A reply to your ticket:\r\n\r\n" + reply.Message);
            return Ok(reply);
        }

        [Route("{ticketId:int:min(1)}/replies")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetTicketReply(int ticketId)
        {
            return Ok(_ticketsTransaction.GetTicketReply(ticketId, ConditionalApiUserId));
        }

        #endregion

        #region Tickets Categories

        /// <summary>
        /// The leading ~ overrides the tickets prefix, so this resolves to POST
        /// panel-conf/tickets/categories.
        /// </summary>
        [Route("~/panel-conf/tickets/categories")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "AddCategory","", "input.DisplayName")]
        public HttpResponseMessage AddCategory(CategoryDto input)
        {
            return Ok(_ticketsTransaction.AddCategory(input, ApiUserId));
        }

        [Route("~/panel-conf/tickets/categories/{categoryId:int:min(1)}")]
        [HttpDelete]
        [Audit("Tickets", "DeleteCategory", "", "input.DisplayName")]
        public HttpResponseMessage DeleteCategory(int categoryId)
        {
            _ticketsTransaction.DeleteCategory(categoryId, ApiUserId);
            return Ok();
        }

        /// <summary>
        /// No user id is passed, so this controller asks for the same category list for every
        /// caller.
        /// </summary>
        [Route("~/panel-conf/tickets/categories")]
        [HttpGet]
        public HttpResponseMessage GetAllCategory()
        {
            return Ok(_ticketsTransaction.GetAllCategory());
        }

        [Route("~/panel-conf/tickets/categories/{categoryId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetCategoryDetail(int categoryId)
        {
            return Ok(_ticketsTransaction.GetCategoryDetail(categoryId));
        }


        [Route("~/panel-conf/tickets/categories/{categoryId:int:min(1)}")]
        [HttpPut]
        [Audit("Tickets", "UpdateCategory", "", "input.DisplayName")]
        [ValidateModel]
        public HttpResponseMessage UpdateCategory(int categoryId, CategoryDto input)
        {
            return Ok(_ticketsTransaction.UpdateCategory(categoryId, input, ApiUserId));
        }


        #endregion

        #region Tickets Attachments

        /// <summary>
        /// Web API matches the route token TicketId to the parameter ticketId case-insensitively,
        /// so POST tickets/7/attachments gives ticketId 7.
        /// </summary>
        [Route("{TicketId:int:min(1)}/attachments")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "AddTicketAttachment", "input.TicketId","")]
        public HttpResponseMessage AddTicketAttachment(int ticketId, AttachmentsDto input)
        {
            return Ok(_ticketsTransaction.AddTicketAttachment(ticketId, input, ConditionalApiUserId));
        }

        [Route("{TicketId:int:min(1)}/attachments")]
        [HttpGet]
        public HttpResponseMessage GetAllAttachments(int ticketId)
        {
            return Ok(_ticketsTransaction.GetAllAttachments(ticketId, ConditionalApiUserId));
        }

        /// <summary>
        /// Both ids must be integers of at least 1; for example, GET tickets/7/attachments/3 binds
        /// ticketId 7 and attachmentId 3.
        /// </summary>
        [Route("{TicketId:int:min(1)}/attachments/{AttachmentId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetAttachmentDetail(int ticketId, int attachmentId)
        {
            return Ok(_ticketsTransaction.GetAttachmentDetail(ticketId, attachmentId, ConditionalApiUserId));
        }


        #endregion


    }
}
