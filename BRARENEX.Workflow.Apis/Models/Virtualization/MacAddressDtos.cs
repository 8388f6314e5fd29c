using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Virtualization
{
    /// <summary>
    /// A MAC address of the pool that virtual machines take their addresses from.
    /// </summary>
    public class MacAddressDto
    {
        public int Id { get; set; }
        [Required]
        [RegularExpression("^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$")]
        public string MacAddress { get; set; }
        public bool IsInUse { get; set; }
    }

    public class MacAddressSearchDto
    {
        public string SearchKeyword { get; set; }
        public bool? IsInUse { get; set; }
        [Range(0, int.MaxValue)]
        public int PageNo { get; set; }
        [Range(0, int.MaxValue)]
        public int PageSize { get; set; }
    }
}
