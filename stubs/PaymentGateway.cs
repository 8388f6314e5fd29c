// Stand-in for the online payment gateway that charges a customer's card. It answers every charge
// "Declined" (unpaid); only a test's own call to Approve(true) makes it answer "Approved". It keeps
// the answer per reference, which the gateway's callback is checked against. It computes nothing else.
using System.Collections.Concurrent;

namespace Stubs
{
    public static class PaymentGateway
    {
        private static readonly ConcurrentDictionary<string, string> Answers = new ConcurrentDictionary<string, string>();
        private static bool _approve;

        /// <summary>
        /// For tests only: whether later charges are approved.
        /// </summary>
        public static void Approve(bool approve)
        {
            _approve = approve;
        }

        public static string Charge(string reference, decimal amount)
        {
            return Answers[reference] = _approve ? "Approved" : "Declined";
        }

        /// <summary>
        /// The answer given to a reference; null for one the gateway never charged.
        /// </summary>
        public static string Status(string reference)
        {
            string status;
            return Answers.TryGetValue(reference, out status) ? status : null;
        }
    }
}
