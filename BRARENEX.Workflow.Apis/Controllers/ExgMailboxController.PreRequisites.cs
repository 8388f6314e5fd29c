using System.Net.Http;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.Exchange;

namespace BRARENEX.Workflow.Apis.Controllers
{
    public partial class ExgMailboxController
    {
        /// <summary>
        /// The mailbox a PST request is for; false with the refusal when it is disabled.
        /// </summary>
        private bool PreRequisites(int mailboxId, out ExgMailboxDto mbxDetails, out HttpResponseMessage responseMessage)
        {
            mbxDetails = _exgMailboxTransaction.GetExgMailboxDetails(mailboxId).Result;
            responseMessage = mbxDetails.IsEnabled
                ? null
                : Request.CreatePreConditionFailedResponse(ErrorCodes.PreconditionFailed, "The mailbox is disabled.");
            return responseMessage == null;
        }
    }
}
