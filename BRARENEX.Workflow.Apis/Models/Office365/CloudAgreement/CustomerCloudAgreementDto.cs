using System;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Office365.CloudAgreement
{
    /// <summary>
    /// A customer's acceptance of the Microsoft Cloud Agreement for a tenant.
    /// </summary>
    public class CustomerCloudAgreementDto
    {
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        public int O365OrganizationId { get; set; }
        [Required]
        public string FirstName { get; set; }
        [Required]
        public string LastName { get; set; }
        [Required, EmailAddress]
        public string Email { get; set; }
        public DateTime AgreedDate { get; set; }
    }
}
