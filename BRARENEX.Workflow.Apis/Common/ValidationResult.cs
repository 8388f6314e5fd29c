using System.Web.Http;
using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Common
{
    /// <summary>
    /// What a validator found wrong with a request, each under its key; the body of its 400 answer.
    /// </summary>
    public class ValidationResult
    {
        private readonly HttpError _errors = new HttpError();

        public bool IsValid()
        {
            return _errors.Count == 0;
        }

        public static implicit operator HttpError(ValidationResult result)
        {
            return result._errors;
        }

        /// <summary>
        /// Notes the message under the key unless the condition holds.
        /// </summary>
        public ValidationResult Require(bool condition, string key, string message)
        {
            if (!condition && !_errors.ContainsKey(key))
            {
                _errors.Add(key, message);
            }
            return this;
        }

        public ValidationResult RequireId(int id, string key)
        {
            return Require(id > 0, key, "The id must be 1 or more.");
        }

        /// <summary>
        /// A SIP address or URI: name@domain.
        /// </summary>
        public ValidationResult RequireSip(string address, string key)
        {
            return Require(address != null && address.IndexOf('@') > 0 && address.IndexOf('@') < address.Length - 1 && !address.Contains(" "),
                key, "The address must be name@domain.");
        }

        public ValidationResult RequirePaging(OrganizationExistingRecipientsDto search)
        {
            return Require(search.PageNo >= 0 && search.PageSize >= 0, "PageSize", "Pages and page sizes are 0 or more.");
        }

        public ValidationResult RequireText(string text, string key)
        {
            return Require(!string.IsNullOrWhiteSpace(text), key, "The value is required.");
        }
    }
}
