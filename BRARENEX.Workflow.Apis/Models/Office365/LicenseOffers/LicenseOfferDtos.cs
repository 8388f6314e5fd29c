/*
 * Request and record shapes for selling Partner Center offers: a region's priced offer list, an
 * upgrade of a subscription to another offer, and a batch of add-on orders. Each is checked by its
 * data annotations as it arrives.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.Office365.LicenseOffers
{
    /// <summary>
    /// An offer of the Partner Center catalogue the panel sells in a region, at its price.
    /// </summary>
    public class Office365OfferDto
    {
        public int Id { get; set; }
        [Required]
        public string OfferId { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string BillingCycle { get; set; }
        public decimal Price { get; set; }
    }

    public class Office365OffersDto
    {
        [Required]
        public string Region { get; set; }
        [Required]
        public List<Office365OfferDto> Offers { get; set; }
    }

    public class Office365SubscriptionUpgradesOpsDto
    {
        [Required]
        public string UpgradeType { get; set; }
        /// <summary>
        /// The offer to upgrade to.
        /// </summary>
        [Required]
        public string PlanId { get; set; }
    }

    public class Office365AddOnOfferOrdersDto
    {
        /// <summary>
        /// Required only rejects a null list, so an empty list of orders passes.
        /// </summary>
        [Required]
        public List<Office365AddOnOrderDto> Orders { get; set; }
    }

    public class Office365AddOnOrderDto
    {
        [Required]
        public string OfferId { get; set; }
        /// <summary>
        /// An unset int arrives as 0 and so fails this range, as does any quantity above 10000.
        /// </summary>
        [Range(1, 10000)]
        public int Quantity { get; set; }
    }
}
