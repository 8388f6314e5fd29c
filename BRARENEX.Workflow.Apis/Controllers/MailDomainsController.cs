using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.MailDomain;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// Class MailDomainsController.
    /// </summary>
    [RoutePrefix("mail-domains")]
    [ValidateRights]
    public class MailDomainsController : BaseController
    {
        /// <summary>
        /// Each dependency is assigned once in the constructor and is read-only afterwards.
        /// </summary>
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IMailDomainTransaction _mailDomainTransaction;
        private readonly IServersTransaction _serversTransaction;
        private readonly IWebsitesTransaction _websitesTransaction;
        private readonly IDnsTransaction _dnsTransaction;
        private readonly ICustomerSettingTransaction _customerSettingTransaction;
        private readonly IApplicationsTransaction _applicationsTransaction;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailDomainsController"/> class.
        /// </summary>
        /// <param name="mailDomainTransaction">The mail domain transaction.</param>
        /// <param name="userPermTransaction">The user permission transaction.</param>
        /// <param name="serversTransaction">The servers transaction.</param>
        /// <param name="applicationsTransaction">The applications transaction.</param>
        /// <param name="websitesTransaction">The websitesTransaction transaction.</param>
        /// <param name="dnsTransaction">The dnsTransaction transaction.</param>
        /// <param name="customerSettingTransaction">The customerSettingTransaction transaction.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MailDomainsController(IMailDomainTransaction mailDomainTransaction, IUserPermissionsTransaction userPermTransaction, IServersTransaction serversTransaction, IApplicationsTransaction applicationsTransaction,
            IWebsitesTransaction websitesTransaction, IDnsTransaction dnsTransaction, ICustomerSettingTransaction customerSettingTransaction, ICResourceTransaction cresTransaction, IProviderTransaction providerTransaction) : base(customerSettingTransaction)
        {
            // The base constructor has already received customerSettingTransaction before these
            // assignments run.
            this._mailDomainTransaction = mailDomainTransaction;
            this._userPermTransaction = userPermTransaction;
            this._serversTransaction = serversTransaction;
            this._applicationsTransaction = applicationsTransaction;
            this._websitesTransaction = websitesTransaction;
            this._dnsTransaction = dnsTransaction;
            // Kept here as well as passed to the base class, so this class can use it directly.
            this._customerSettingTransaction = customerSettingTransaction;
        }

        /// <summary>
        /// List all mail domains
        /// </summary>
        /// <param name="searchDto">The search data transfer object.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [ValidateModel]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage ListAllMailDomains([FromUri] MailDomainSearchDto searchDto)
        {
            // Route("") under the class prefix maps this action to GET mail-domains, and [FromUri]
            // fills searchDto from query parameters rather than the body.
            return ModelResult(_mailDomainTransaction.ListAllMailDomains(searchDto));
        }

        /// <summary>
        /// To add the mail domain.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [HttpPost]
        [Route("")]
        [ValidateModel]
        [Audit("MailDomains", "AddMailDomain", "", "input.MailDomainName")]
        public HttpResponseMessage AddMailDomain(MailDomainDto input)
        {
            // Shares the mail-domains URL with ListAllMailDomains; POST selects this action, and
            // input is read from the body.
            return ModelResult(_mailDomainTransaction.AddMailDomain(input, OrganizationId));
        }

        /// <summary>
        /// To get the mail domain info.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("{mailDomainId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetMailDomainDetail(int mailDomainId)
        {
            // The int and min(1) constraints keep non-numeric ids and ids of zero or below from
            // matching this route, so this body only sees mailDomainId of 1 or more. For example,
            // GET mail-domains/0 gets no route match.
            return ModelResult(_mailDomainTransaction.GetMailDomainDetail(mailDomainId));
        }

        /// <summary>
        /// To delete the mail domain.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Audit("MailDomain", "DeleteMailDomain", "mailDomainId", "")]
        [Route("{mailDomainId:int:min(1)}")]
        [HttpDelete]
        public HttpResponseMessage DeleteMailDomain(int mailDomainId)
        {
            // Shares its URL template with GetMailDomainDetail; only the HTTP verb selects between
            // the two actions.
            return ModelResult(_mailDomainTransaction.DeleteMailDomain(mailDomainId));
        }

        /// <summary>
        /// To import the mail domain.
        /// </summary>        
        /// <param name="input">The input data transfer object.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [HttpPost]
        [Audit("MailDomain", "ImportMailDomain", "", "")]
        [ValidateModel]
        [Route("import")]
        public HttpResponseMessage ImportMailDomain(ImportMailDomainDto input)
        {
            // The import literal segment cannot clash with {mailDomainId:int:min(1)}, because
            // "import" fails the int constraint.
            return ModelResult(_mailDomainTransaction.ImportMailDomain(input, OrganizationId));
        }

        /// <summary>
        /// Lists the system mail domains.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        /// <returns>System.Net.Http.HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [HttpGet]
        [Route("~/mail-server/{serverId:int:min(1)}/mail-domains", Name = "SystemMailDomainsList")]
        public HttpResponseMessage SystemMailDomainsList(int serverId)
        {
            // The leading ~/ drops the mail-domains prefix, so this action answers at
            // mail-server/{serverId}/mail-domains, yet the class-level [ValidateRights] filter
            // still runs for it. Link generation by the name SystemMailDomainsList depends on that
            // name staying as it is.
            return ModelResult(_mailDomainTransaction.SystemMailDomainsList(serverId));
        }

        /// <summary>
        /// To transfer the mail domain.
        /// </summary>
        /// <param name="mailDomainId">The mail domain identifier.</param>
        /// <param name="input">The input data transfer object.</param>
        /// <returns>HttpResponseMessage.</returns>
        [Audit("MailDomain", "TransferMailDomain", "mailDomainId", "")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("{mailDomainId:int:min(1)}/transfer")]
        [HttpPut]
        [ValidateModel]
        public HttpResponseMessage TransferMailDomain(int mailDomainId, TransferMailDomainDto input)
        {
            // Same rule as UpdateMailBox: mailDomainId is bound from the path and input from the
            // PUT body, so only input may be read from the body.
            return ModelResult(_mailDomainTransaction.TransferMailDomain(mailDomainId, input));
        }

        /// <summary>
        /// List all mailboxes
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="searchDto">The search dto.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("{mailDomainId:int:min(1)}/mailboxes")]
        [ValidateModel]
        [HttpGet]
        public HttpResponseMessage ListAllMailBoxes(int mailDomainId, [FromUri] MailBoxSearchDto searchDto)
        {
            // searchDto is bound from the query string because of [FromUri], while mailDomainId
            // comes from the path.
            return ModelResult(_mailDomainTransaction.ListAllMailBoxes(mailDomainId, searchDto));
        }

        /// <summary>
        /// To add the mailboxes
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="input">The input.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Audit("MailBoxes", "AddMailBox", "", "input.MailBoxName")]
        [HttpPost]
        [Route("{mailDomainId:int:min(1)}/mailboxes")]
        [ValidateModel]
        public HttpResponseMessage AddMailBox(int mailDomainId, MailBoxDto input)
        {
            // Shares its template with ListAllMailBoxes; POST selects this action, and input comes
            // from the body.
            return ModelResult(_mailDomainTransaction.AddMailBox(mailDomainId, input));
        }

        /// <summary>
        /// To get the mail box detail
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="mailBoxId">The mail box id.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("{mailDomainId:int:min(1)}/mailboxes/{mailBoxId:int:min(1)}")]
        [HttpGet]
        public HttpResponseMessage GetMailBoxDetail(int mailDomainId, int mailBoxId)
        {
            // Both ids must be integers of 1 or more; GET, PUT and DELETE on this template differ
            // only by verb.
            return ModelResult(_mailDomainTransaction.GetMailBoxDetail(mailDomainId, mailBoxId));
        }

        /// <summary>
        /// To update the mail box.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="mailBoxId">The mail box id.</param>
        /// <param name="input">The input.</param>
        /// <returns>HttpResponseMessage.</returns>
        [Audit("MailBox", "UpdateMailBox", "input.MailBoxId", "")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [ValidateModel]
        [HttpPut]
        [Route("{mailDomainId:int:min(1)}/mailboxes/{mailBoxId:int:min(1)}")]
        public HttpResponseMessage UpdateMailBox(int mailDomainId, int mailBoxId, UpdateMailBoxDto input)
        {
            // mailBoxId comes from the URL and input from the request body. Web API reads at most
            // one parameter from the body, so any further value must come from the route or the
            // query string.
            return ModelResult(_mailDomainTransaction.UpdateMailBox(mailDomainId, mailBoxId, input));
        }

        /// <summary>
        /// To delete the mail box.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="mailBoxId">The mail box id.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Audit("MailBox", "DeleteMailBox", "mailBoxId", "")]
        [HttpDelete]
        [Route("{mailDomainId:int:min(1)}/mailboxes/{mailBoxId:int:min(1)}")]
        public HttpResponseMessage DeleteMailBox(int mailDomainId, int mailBoxId)
        {
            // Reached only by DELETE on the same template as GetMailBoxDetail and UpdateMailBox.
            return ModelResult(_mailDomainTransaction.DeleteMailBox(mailDomainId, mailBoxId));
        }

        /// <summary>
        /// List all email addresses
        /// </summary>
        /// <param name="mailDomainId">The mail domain identifier.</param>
        /// <param name="mailBoxId">The mail box identifier.</param>
        /// <param name="searchDto">The search data transfer object.</param>
        /// <returns>System.Net.Http.HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [ValidateModel]
        [Route("{mailDomainId:int:min(1)}/mailboxes/{mailBoxId:int:min(1)}/email-aliases")]
        [HttpGet]
        public HttpResponseMessage ListAllEmailAddresses(int mailDomainId, int mailBoxId, [FromUri] MailboxAliasSearchDto searchDto)
        {
            // mailDomainId and mailBoxId must both be integers of 1 or more to match; searchDto
            // comes from the query string.
            return ModelResult(_mailDomainTransaction.ListAllEmailAddresses(mailDomainId, mailBoxId, searchDto));
        }

        /// <summary>
        /// To add the email addresses
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="mailBoxId">The mail box id.</param>
        /// <param name="input">The input.</param>
        /// <returns>System.Net.Http.HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [ValidateModel]
        [Audit("MailBox", "AddEmailAddress", "mailBoxId", "")]
        [Route("{mailDomainId:int:min(1)}/mailboxes/{mailBoxId:int:min(1)}/email-aliases")]
        [HttpPost]
        public HttpResponseMessage AddEmailAddress(int mailDomainId, int mailBoxId, MailboxAliasDto input)
        {
            // POST on the email-aliases template selects this action instead of
            // ListAllEmailAddresses; input comes from the body.
            return ModelResult(_mailDomainTransaction.AddEmailAddress(mailDomainId, mailBoxId, input));
        }

        /// <summary>
        /// To delete the email address detail
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="mailBoxId">The mail box id.</param>
        /// <param name="emailAddress">The email address.</param>
        /// <returns>System.Net.Http.HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("{mailDomainId:int:min(1)}/mailboxes/{mailBoxId:int:min(1)}/email-aliases/{emailAddress}")]
        [Audit("MailBox", "DeleteEmailAddress", "mailBoxId", "")]
        [HttpDelete]
        public HttpResponseMessage DeleteEmailAddress(int mailDomainId, int mailBoxId, string emailAddress)
        {
            // emailAddress is taken from one path segment with no type constraint, so any
            // non-empty segment matches. A value holding an unescaped '/' would split into two
            // segments and miss this route.
            return ModelResult(_mailDomainTransaction.DeleteEmailAddress(mailDomainId, mailBoxId, emailAddress));
        }


        /// <summary>
        /// Lists all distribution list.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [HttpGet]
        [ValidateModel]
        [Route("{mailDomainId:int:min(1)}/distribution-lists")]
        public HttpResponseMessage ListAllDistributionList(int mailDomainId)
        {
            // Shares its template with AddDistributionList; GET and POST select between them.
            return ModelResult(_mailDomainTransaction.ListAllDistributionList(mailDomainId));
        }

        /// <summary>
        /// To add distribution list.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="input">The input.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Audit("DistributionList", "AddDistributionList", "", "input.DistributionListName")]
        [ValidateModel]
        [Route("{mailDomainId:int:min(1)}/distribution-lists")]
        [HttpPost]
        public HttpResponseMessage AddDistributionList(int mailDomainId, DistributionListDto input)
        {
            // input is read from the body, and mailDomainId from the path.
            return ModelResult(_mailDomainTransaction.AddDistributionList(mailDomainId, input));
        }

        /// <summary>
        /// To get the distribution list detail
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="listName">Name of the list.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("{mailDomainId:int:min(1)}/distribution-lists/{listName}")]
        [HttpGet]
        public HttpResponseMessage GetDistributionListDetail(int mailDomainId, string listName)
        {
            // listName is an unconstrained string segment. GET, PUT and DELETE share this template
            // and differ only by verb.
            return ModelResult(_mailDomainTransaction.GetDistributionListDetail(mailDomainId, listName));
        }

        /// <summary>
        /// To update the distribution list
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="input">The input.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [ValidateModel]
        [Audit("DistributionList", "UpdateDistributionList", "mailDomainId", "listName")]
        [Route("{mailDomainId:int:min(1)}/distribution-lists/{listName}")]
        [HttpPut]
        public HttpResponseMessage UpdateDistributionList(int mailDomainId, string listName, DistributionListDto input)
        {
            // listName comes from the path and input from the body, so the two are bound
            // separately.
            return ModelResult(_mailDomainTransaction.UpdateDistributionList(mailDomainId, listName, input));
        }

        /// <summary>
        /// To delete the distribution list.
        /// </summary>
        /// <param name="mailDomainId">The mail domain id.</param>
        /// <param name="listName">Name of the list.</param>
        /// <returns>HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Audit("DistributionList", "DeleteDistributionList", "mailDomainId", "listName")]
        [Route("{mailDomainId:int:min(1)}/distribution-lists/{listName}")]
        [HttpDelete]
        public HttpResponseMessage DeleteDistributionList(int mailDomainId, string listName)
        {
            // Reached only by DELETE on the distribution-list template shared with the GET and PUT
            // actions.
            return ModelResult(_mailDomainTransaction.DeleteDistributionList(mailDomainId, listName));
        }

        /// <summary>
        /// Gets the mail server information.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        /// <param name="inputDto">The input data transfer object.</param>
        /// <returns>System.Net.Http.HttpResponseMessage.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Route("~/servers/{serverId:int:min(1)}/mail/info", Name = "GetMailServerInfo")]
        public HttpResponseMessage GetMailServerInfo(int serverId, [FromUri] InputMailServerSettingsDto inputDto)
        {
            // No HTTP method attribute is set, so Web API picks the verb from the action name, and
            // the Get prefix makes this a GET endpoint. Renaming it without adding [HttpGet]
            // changes which requests reach it. The ~/ route answers at
            // servers/{serverId}/mail/info, outside the mail-domains prefix, and inputDto is
            // filled from the query string.
            return ModelResult(_mailDomainTransaction.GetMailServerInfo(serverId, inputDto));
        }

    }
}
