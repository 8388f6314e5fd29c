/*
 * A flat record of the caller's id filter, organization, level and contact fields. The
 * controllers' MyContext property fills the id filter, HcOrgId, HcVendorId, name, country and
 * email. Address, city, state, mobile and zip stay null there.
 */
namespace BRARENEX.Workflow.Apis.Models.Common
{
    /// <summary>
    /// The caller as the billing code reads it.
    /// </summary>
    public class MyContext
    {
        public int? ConditionalApiUserId { get; set; }
        public int? HcOrgId { get; set; }
        public int? HcVendorId { get; set; }
        public string HcUserFirstName { get; set; }
        public string HcUserAddressLine1 { get; set; }
        public string HcUserAddressLine2 { get; set; }
        public string HcUserCity { get; set; }
        public string HcUserStateName { get; set; }
        public string HcUserCountryName { get; set; }
        public string HcUserEmail { get; set; }
        public string HcUserMobile { get; set; }
        public string HcUserZipOrPincode { get; set; }
    }
}
