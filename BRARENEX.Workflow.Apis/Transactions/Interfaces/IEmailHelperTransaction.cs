namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The panel's e-mails.
    /// </summary>
    public interface IEmailHelperTransaction
    {
        /// <summary>
        /// Tells the new owner that the machine is now his.
        /// </summary>
        void SendVmTransferMail(string fromEmail, string toEmail, string toName, string vmDisplayName);

        /// <summary>
        /// Tells the recipient what happened to the ticket.
        /// </summary>
        void SendTicketMail(string toEmail, string ticketNumber, string subject, string text);
    }
}
