/*
 * Sends the panel's notification e-mails by passing a recipient address, a subject and a body,
 * plus an optional sender, to SendEmailHelper.Send.
 */
using BRARENEX.Common.Helpers;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The panel's e-mails, through the configured smtp (App_Data/mail).
    /// </summary>
    public class EmailHelperTransaction : IEmailHelperTransaction
    {
        public void SendVmTransferMail(string fromEmail, string toEmail, string toName, string vmDisplayName)
        {
            // The body greets toName and uses CRLF line breaks; fromEmail is passed as the sender,
            // while ticket mails pass none.
            SendEmailHelper.Send(toEmail, "Virtual machine " + vmDisplayName + " transferred to you",
                "Dear " + toName + ",\r\n\r\nthe virtual machine " + vmDisplayName + " is now yours.", fromEmail);
        }

        public void SendTicketMail(string toEmail, string ticketNumber, string subject, string text)
        {
            // The subject gets the ticket number in square brackets, e.g. ticket 1042 with subject
            // "Disk full" becomes "[1042] Disk full"; the text is sent unchanged.
            SendEmailHelper.Send(toEmail, "[" + ticketNumber + "] " + subject, text);
        }
    }
}
