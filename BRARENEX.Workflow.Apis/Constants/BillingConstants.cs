/*
 * Fixed strings of billing: the parts that make up permission names, the not-found messages and
 * the sentence fragments of permission refusals.
 */
namespace BRARENEX.Workflow.Apis.Constants
{
    /// <summary>
    /// The parts of the billing permission names: module.permission.site, e.g. "Bil.Write.InvItm".
    /// </summary>
    public static class Modules
    {
        public const string Bil = "Bil";
    }

    public static class Permissions
    {
        public const string Read = "Read";
        public const string Write = "Write";
    }

    public static class AppSites
    {
        public const string View = "View";
        public const string InvItm = "InvItm";
    }

    public static class APIMessages
    {
        public const string NoInvoiceDetailsFound = "No invoice details found.";
        public const string InvoiceDetailsNotFound = "No invoices found.";
    }

    public static class BillingModelValidationMessages
    {
        public static class PermissionMessages
        {
            /// <summary>
            /// The fragments are joined around a name, so the spaces at their ends are part of the
            /// text. For example, "The " + "customer" + " may not cancel invoice items." reads as
            /// one sentence.
            /// </summary>
            public const string Upd = "The ";
            public const string CancelInvoiceItem = " may not cancel invoice items.";
            public const string ChargeBackInvoiceItem = " may not charge back invoice items.";
        }
    }
}
