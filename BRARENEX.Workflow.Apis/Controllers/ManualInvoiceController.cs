using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using BRARENEX.Workflow.Data.Entities;

namespace BRARENEX.Workflow.Apis.Controllers
{
    public static class ManualInvoiceController
    {
        /// <summary>
        /// The symbol of the global default currency, or "No Currency found".
        /// </summary>
        public static string GetCurrencySymbol()
        {
            var currency = DataStore.Find<Currency>(BillingTransaction.Config(null).CurrencyId);
            return currency == null ? "No Currency found" : currency.Symbol;
        }
    }
}
