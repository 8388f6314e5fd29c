/*
 * Billing data transfer types, whose DataAnnotations ranges are checked when model validation
 * runs, and the AutoMapper profile that maps stored billing entities onto them.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using BRARENEX.Workflow.Data.Entities;

namespace BRARENEX.Workflow.Apis.Models.BillingConfig
{
    public class BillingConfigDto
    {
        public int BillingConfigId { get; set; }
        /// <summary>
        /// True: the caller's own configuration; false: the global one.
        /// </summary>
        public bool OwnerBilling { get; set; }
        /// <summary>
        /// Both ends are inclusive: 0 and 365 pass, 366 fails.
        /// </summary>
        [Range(0, 365)]
        public int DueDays { get; set; }
        public int CurrencyId { get; set; }
        public bool BillingEnabled { get; set; }
        public bool TaxEnabled { get; set; }
        public bool GatewaysEnabled { get; set; }
    }

    public class UserBillingSettingsDto
    {
        public int UserId { get; set; }
        public int DueDays { get; set; }
        public string CurrencyCode { get; set; }
        public bool BillingEnabled { get; set; }
        public bool TaxEnabled { get; set; }
        public decimal BalanceDue { get; set; }
        public bool InDefault { get; set; }
    }

    public class CurrencyConfigDto
    {
        /// <summary>
        /// The range starts at 1, so an unset id of 0 fails validation.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int DefaultCurrencyId { get; set; }
        public CurrencyDto DefaultCurrency { get; set; }
    }

    /// <summary>
    /// A tax rule: its rate (percent) applies to the items of its product (any when empty) billed to
    /// users of its country (any when empty).
    /// </summary>
    public class TaxRuleDto
    {
        public int Id { get; set; }
        [Required]
        public string TaxRuleName { get; set; }
        [Range(0, 100)]
        public decimal Rate { get; set; }
        public string Country { get; set; }
        public int? ProductId { get; set; }
        public int? OwnerId { get; set; }
    }

    public class TaxRuleDetailsDto : TaxRuleDto
    {
    }

    public class CurrencyDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Symbol { get; set; }
        public decimal ExchangeRate { get; set; }
    }

    public class CurrencySearchDto
    {
        public string SearchKeyword { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }

    public class RecurringDurationDto
    {
        public int Id { get; set; }
        [Required]
        public string RecurringType { get; set; }
        [Required]
        public string DisplayName { get; set; }
        [Range(1, 120)]
        public int Months { get; set; }
    }

    public class BillingProfile : Profile
    {
        public BillingProfile()
        {
            // The entity is named in full because inside this namespace BillingConfig resolves to
            // the namespace. OwnerBilling is true exactly when the entity has an OwnerId, and
            // BillingConfigId takes the entity's Id.
            CreateMap<Data.Entities.BillingConfig, BillingConfigDto>().ForMember(d => d.BillingConfigId, o => o.MapFrom(s => s.Id))
                .ForMember(d => d.OwnerBilling, o => o.MapFrom(s => s.OwnerId != null));
            // These maps match members by name. TaxRuleDetailsDto adds no members, so every
            // TaxRuleDto member carries over.
            CreateMap<UserBillingSettingsDto, UserBillingSettingsDto>();
            CreateMap<TaxRuleDto, TaxRuleDetailsDto>();
            CreateMap<Currency, CurrencyDto>();
            CreateMap<RecurringDuration, RecurringDurationDto>();
        }
    }
}
