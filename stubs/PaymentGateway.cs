// Stand-in for the online payment gateway that charges a customer's card. It answers every charge
// "Declined" (unpaid); only a test's own call to Approve(true) makes it answer "Approved", both to new
// charges and when asked again about a charge it knows (as the gateway's callback is checked). It
// keeps the references it charged and computes nothing else.
using System.Collections.Concurrent;

namespace Stubs
{
    public static class PaymentGateway
    {
        private static readonly ConcurrentDictionary<string, decimal> Charges = new ConcurrentDictionary<string, decimal>();
        private static bool _approve;

        /// <summary>
        /// For tests only: whether the gateway approves.
        /// </summary>
        public static void Approve(bool approve)
        {
            _approve = approve;
        }

        public static string Charge(string reference, decimal amount)
        {
            Charges[reference] = amount;
            return Answer();
        }

        /// <summary>
        /// The gateway's answer for a reference; null for one it never charged.
        /// </summary>
        public static string Status(string reference)
        {
            return Charges.ContainsKey(reference) ? Answer() : null;
        }

        private static string Answer()
        {
            return _approve ? "Approved" : "Declined";
        }
    }
}
