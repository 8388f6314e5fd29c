using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using BRARENEX.Common;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Common;
using BRARENEX.Workflow.Apis.Common.Language;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.Ticket;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// ValidateRights on the class applies to every action below, including the category routes
    /// that step outside the "tickets" prefix.
    /// </summary>
    [RoutePrefix("tickets")]
    [ValidateRights]
    public class TicketsController : BaseController
    {
        private readonly IUserPermissionsTransaction _userPermisionsTransaction;
        private readonly ITicketTransaction _ticketsTransaction;
        private readonly IEmailHelperTransaction _emailHelperTransaction;
        private readonly IUserTransaction _userTransaction;

        public TicketsController(IUserPermissionsTransaction userPermTransaction, ITicketTransaction ticketsTransaction,
            IEmailHelperTransaction emailHelperTransaction, IUserTransaction userTransaction)
        {            
        }

        #region Summary/Stats

        /// <summary>
        /// The int constraint on the ticket id routes stops "summary" from being taken as a ticket
        /// id, so this literal path reaches only this action.
        /// </summary>
        [Route("summary")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllStats()
        {            
            return null;
        }

        #endregion

        #region Tickets        

        [Route("")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetAllTickets([FromUri] TicketSearchDto input)
        {            
            return null;
        }

        /// <summary>
        /// The int:min(1) constraint means zero, negative or non-numeric ids never match a route
        /// here, so these actions only ever see ids of 1 or more.
        /// </summary>
        [Route("{ticketId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetTicketDetail(int ticketId)
        {            
            return null;
        }

        [Route("{ticketId:int:min(1)}")]
        [HttpDelete]
        [Audit("Tickets", "DeleteTicket", "ticketId","")]
        public HttpResponseMessage DeleteTicket(int ticketId)
        {            
            return null;
        }

        [Route("")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "AddTicket", "", "input.Subject")]
        public HttpResponseMessage AddTicket(TicketDto input)
        {            
            return null;
        }

        [Route("{ticketId:int:min(1)}")]
        [HttpPut]
        [Audit("Tickets", "UpdateTicket", "", "input.TicketNumber")]
        public HttpResponseMessage UpdateTicket(TicketDto input)
        {            
            return null;
        }


        #endregion

        #region Ticket Replies

        [Route("{ticketId:int:min(1)}/replies")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "ReplyTicket","input.TicketResponseId", "")]
        public HttpResponseMessage ReplyTicket(int ticketId, TicketResponseDto input)
        {            
            return null;
        }

        [Route("{ticketId:int:min(1)}/replies")]
        [HttpGet]
        [ValidateModel]
        public HttpResponseMessage GetTicketReply(int ticketId)
        {            
            return null;
        }

        #endregion

        #region Tickets Categories

        /// <summary>
        /// The leading "~/" discards the class route prefix, so the category endpoints sit at
        /// panel-conf/tickets/categories and not under tickets/.
        /// </summary>
        [Route("~/panel-conf/tickets/categories")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "AddCategory","", "input.DisplayName")]
        public HttpResponseMessage AddCategory(CategoryDto input)
        {            
            return null;
        }

        [Route("~/panel-conf/tickets/categories/{categoryId:int:min(1)}")]
        [HttpDelete]
        [Audit("Tickets", "DeleteCategory", "", "input.DisplayName")]
        public HttpResponseMessage DeleteCategory(int categoryId)
        {            
            return null;
        }

        [Route("~/panel-conf/tickets/categories")]
        [HttpGet]
        public HttpResponseMessage GetAllCategory()
        {            
            return null;
        }

        [Route("~/panel-conf/tickets/categories/{categoryId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetCategoryDetail(int categoryId)
        {            
            return null;
        }


        [Route("~/panel-conf/tickets/categories/{categoryId:int:min(1)}")]
        [HttpPut]
        [Audit("Tickets", "UpdateCategory", "", "input.DisplayName")]
        [ValidateModel]
        public HttpResponseMessage UpdateCategory(CategoryDto input)
        {            
            return null;
        }


        #endregion

        #region Tickets Attachments

        [Route("{TicketId:int:min(1)}/attachments")]
        [HttpPost]
        [ValidateModel]
        [Audit("Tickets", "AddTicketAttachment", "input.TicketId","")]
        public HttpResponseMessage AddTicketAttachment(AttachmentsDto input)
        {            
            return null;
        }

        /// <summary>
        /// The template names TicketId while the parameter is ticketId; Web API matches route
        /// values to parameters without regard to case, so it still binds.
        /// </summary>
        [Route("{TicketId:int:min(1)}/attachments")]
        [HttpGet]
        public HttpResponseMessage GetAllAttachments(int ticketId)
        {            
            return null;
        }

        /// <summary>
        /// TicketId and AttachmentId bind to ticketId and attachmentId without regard to case, and
        /// both must be 1 or more for the route to match.
        /// </summary>
        [Route("{TicketId:int:min(1)}/attachments/{AttachmentId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetAttachmentDetail(int ticketId, int attachmentId)
        {            
            return null;
        }


        #endregion


    }
}
