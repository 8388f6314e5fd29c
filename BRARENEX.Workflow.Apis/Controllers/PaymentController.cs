/*
 * Exposes billing/payments endpoints for starting a payment, receiving a payment response,
 * registering a payment, and searching payments and gateway transactions. Each action logs its
 * start with methodStartingText() and then delegates to IPaymentTransaction, so the business logic
 * lives behind that interface. Most calls also pass ConditionalApiUserId. Results of the POST
 * creations go through ReturnPostResponse, and reads and the payment response go through
 * ReturnOkResponse. ValidateRights is applied to the whole class.
 */
using System.Net.Http;
using System.Web.Http;
using BRARENEX.Common.Helpers;
using BRARENEX.Common.Logging;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Models.Gateway;
using BRARENEX.Workflow.Apis.Models.Payments;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Controllers
{
    [ValidateRights]
    [RoutePrefix("billing/payments")]
    public class PaymentController : BaseController
    {
        /// <summary>
        /// This is the transaction that the actions below call.
        /// </summary>
        private readonly IPaymentTransaction _paymentTransaction;
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IUserTransaction _userTransaction;
        private readonly IBillingReportTransaction _billingReportTransaction;
        private readonly IBillingConfigTransaction _billingConfigTransaction;
        private readonly IEmailHelperTransaction _emailHelperTransaction;
        private readonly ICurrencyTransaction _currencyTransaction;

        /// <summary>
        /// PaymentController
        /// </summary>
        /// <param name="paymentTransaction"></param>
        /// <param name="userPermTransaction"></param>
        /// <param name="userTransaction"></param>
        /// <param name="billingReportTransaction"></param>
        /// <param name="emailHelperTransaction"></param>
        /// <param name="billingConfigTransaction"></param>
        /// <param name="currencyTransaction"></param>
        public PaymentController(IPaymentTransaction paymentTransaction, IUserPermissionsTransaction userPermTransaction,
            IUserTransaction userTransaction,
            IBillingReportTransaction billingReportTransaction,
            IEmailHelperTransaction emailHelperTransaction,
            IBillingConfigTransaction billingConfigTransaction,
            ICurrencyTransaction currencyTransaction
        )
        {
            _paymentTransaction = paymentTransaction;
            _userPermTransaction = userPermTransaction;
            _userTransaction = userTransaction;
            _billingReportTransaction = billingReportTransaction;
            _emailHelperTransaction = emailHelperTransaction;
            _billingConfigTransaction = billingConfigTransaction;
            _currencyTransaction = currencyTransaction;
        }


        /// <summary>
        /// An empty route binds to the prefix itself, so a POST to billing/payments lands here. The
        /// DTO comes from the request body.
        /// </summary>
        [Route("")]
        [HttpPost]
        [AllowDefaulter()]
        public HttpResponseMessage Payment(PaymentDto paymentDto)
        {
            Logger.Info(methodStartingText());
            return Request.ReturnPostResponse(_paymentTransaction.Payment(paymentDto, ConditionalApiUserId));
        }

        /// <summary>
        /// The full path is billing/payments/payment-response. AllowAnonymous lets this action run
        /// without an authenticated caller. It is the only action here that passes no user id;
        /// PaymentResponse receives just the posted DTO.
        /// </summary>
        [Route("payment-response")]
        [HttpPost]
        [AllowAnonymous()]
        [AllowDefaulter()]
        public HttpResponseMessage PaymentResponse(PaymentResponseDto paymentResponseDto)
        {
            Logger.Info(methodStartingText());
            return Request.ReturnOkResponse(_paymentTransaction.PaymentResponse(paymentResponseDto));
        }


        /// <summary>
        /// GetAllPayments
        /// </summary>
        /// <param name="searchDto"></param>
        /// <returns></returns>
        [Route("all-payments")]
        [HttpGet]
        [ValidateModel()]
        public HttpResponseMessage GetAllPayments([FromUri] PaymentsSearchDto searchDto)
        {
            Logger.Info(methodStartingText());
            return Request.ReturnOkResponse(_paymentTransaction.GetAllPayments(searchDto, ConditionalApiUserId));
        }


        /// <summary>
        /// GetPaymentDetails
        /// </summary>
        /// <param name="paymentId"></param>
        /// <returns></returns>
        [Route("{paymentId:int:min(1)}", Name = "GetPaymentDetails")]
        [HttpGet]
        [AllowDefaulter()]
        public HttpResponseMessage GetPaymentDetails(int paymentId)
        {
            Logger.Info(methodStartingText());
            return Request.ReturnOkResponse(_paymentTransaction.GetPaymentDetails(paymentId, ConditionalApiUserId));
        }

        /// <summary>
        /// RegisterPayment
        /// </summary>
        /// <param name="registerpaymentDto"></param>
        /// <returns></returns>
        [Route("registerpayment")]
        [HttpPost]
        [AllowDefaulter()]
        public HttpResponseMessage RegisterPayment(RegisterPaymentsDto registerpaymentDto)
        {
            Logger.Info(methodStartingText());
            return Request.ReturnPostResponse(_paymentTransaction.RegisterPayment(registerpaymentDto, ConditionalApiUserId));
        }


        /// <summary>
        /// Follows the same pattern as GetAllPayments: a query-string search model is validated and
        /// then passed along with ConditionalApiUserId.
        /// </summary>
        [Route("all-gatewaytransactions")]
        [HttpGet]
        [ValidateModel()]
        public HttpResponseMessage GetAllGatewayTransactions([FromUri] GatewayTransactionsSearchDto searchDto)
        {
            Logger.Info(methodStartingText());
            return Request.ReturnOkResponse(_paymentTransaction.GetAllGatewayTransactions(searchDto, ConditionalApiUserId));
        }
    }
}
