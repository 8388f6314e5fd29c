/*
 * Keeps billing configuration, tax rules, currencies and recurring durations in the store. A
 * configuration with no owner is the global one; an owner's row overrides it for that owner, and
 * Config resolves which one applies. Calls that change global data compare the caller's level code
 * with AdminLevel and return false when they differ. Most writes report the store's update result.
 * Lists are filtered to global rows, the caller's own rows, or both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Models.BillingConfig;
using BRARENEX.Workflow.Apis.Models.Invoice;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Entities;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Billing configuration, tax rules, currencies and recurring durations. Global settings change
    /// only at the administrator's level (1); an owner's configuration belongs to its owner.
    /// </summary>
    public class BillingTransaction : IBillingConfigTransaction, ITaxRuleTransaction, ICurrencyTransaction,
        IRecurringDurationsTransaction, IItemRecurringDurationsTransaction, IBillingReportTransaction
    {
        /// <summary>
        /// The administrator's level code. Only this level may change global configuration,
        /// currencies and recurring durations.
        /// </summary>
        private const int AdminLevel = 1;

        /// <summary>
        /// The owner's configuration, else the global one.
        /// </summary>
        public static BillingConfig Config(int? ownerId)
        {
            // With a null owner, the first lookup matches nothing, so the global row is returned.
            // Owner 7 with no row of its own also gets the global row.
            return DataStore.Find<BillingConfig>(c => ownerId != null && c.OwnerId == ownerId)
                ?? DataStore.Find<BillingConfig>(c => c.OwnerId == null);
        }

        public bool AddOrUpdateBillingConfig(BillingConfigDto input, int? conditionalApiUserId, int levelCode)
        {
            // OwnerBilling selects the caller's own row; otherwise the target is the global row,
            // whose owner is null.
            var ownerId = input.OwnerBilling ? conditionalApiUserId : null;
            var config = DataStore.Find<BillingConfig>(c => c.OwnerId == ownerId);
            if (config == null)
            {
                // A missing row is inserted empty and then filled by Save.
                config = DataStore.Insert(new BillingConfig { OwnerId = ownerId });
            }
            return Save(config, input, levelCode);
        }

        public bool UpdateBillingConfig(BillingConfigDto input, int billingConfigId, int? conditionalApiUserId, int levelCode)
        {
            // An administrator (no conditional user) may update any row; anyone else may update
            // only their own.
            var config = DataStore.Find<BillingConfig>(c => c.Id == billingConfigId && (conditionalApiUserId == null || c.OwnerId == conditionalApiUserId));
            return config != null && Save(config, input, levelCode);
        }

        private static bool Save(BillingConfig config, BillingConfigDto input, int levelCode)
        {
            // The global row is saved only at AdminLevel, and the currency must exist. If either
            // check fails, false is returned and no field changes.
            if ((config.OwnerId == null && levelCode != AdminLevel) || DataStore.Find<Currency>(input.CurrencyId) == null)
            {
                return false;
            }
            config.DueDays = input.DueDays;
            config.CurrencyId = input.CurrencyId;
            config.BillingEnabled = input.BillingEnabled;
            config.TaxEnabled = input.TaxEnabled;
            config.GatewaysEnabled = input.GatewaysEnabled;
            return DataStore.Update(config);
        }

        public BillingConfig GetBillingConfig(bool ownerBilling, bool orGlobal, int? conditionalApiUserId)
        {
            // With ownerBilling set and orGlobal not set, only the caller's own row is returned,
            // or null if there is none. Otherwise Config falls back to the global row.
            return ownerBilling && !orGlobal
                ? DataStore.Find<BillingConfig>(c => c.OwnerId != null && c.OwnerId == conditionalApiUserId)
                : Config(ownerBilling ? conditionalApiUserId : null);
        }

        public UserBillingSettingsDto GetUserBillingSettings(int userId)
        {
            // Null for an unknown user.
            if (DataStore.Find<UserDto>(userId) == null)
            {
                return null;
            }
            var config = Config(userId);
            // BalanceDue sums the BalanceDue of the user's unpaid invoices, giving 0 when there
            // are none. InDefault is what InvoiceTransaction.Overdue reports.
            return new UserBillingSettingsDto
            {
                UserId = userId,
                DueDays = config.DueDays,
                CurrencyCode = DataStore.Find<Currency>(config.CurrencyId).Code,
                BillingEnabled = config.BillingEnabled,
                TaxEnabled = config.TaxEnabled,
                BalanceDue = DataStore.Where<InvoiceDetailDto>(i => i.ApiUserId == userId && i.Status == InvoiceDetailDto.Unpaid).Sum(i => i.BalanceDue),
                InDefault = InvoiceTransaction.Overdue(userId)
            };
        }

        public bool SetBillingAction(bool enabled, int levelCode)
        {
            return SetGlobal(levelCode, c => c.BillingEnabled = enabled);
        }

        public bool SetTaxAction(bool enabled, int levelCode)
        {
            return SetGlobal(levelCode, c => c.TaxEnabled = enabled);
        }

        public bool SetGatewaysAction(bool enabled, int levelCode)
        {
            return SetGlobal(levelCode, c => c.GatewaysEnabled = enabled);
        }

        private static bool SetGlobal(int levelCode, Action<BillingConfig> change)
        {
            // Only the global row changes, and only at AdminLevel.
            if (levelCode != AdminLevel)
            {
                return false;
            }
            var config = Config(null);
            change(config);
            return DataStore.Update(config);
        }

        public CurrencyConfigDto GetCurrencyConfig(int? conditionalApiUserId)
        {
            // Falls back to the global row's currency when the caller has no row of their own.
            var config = Config(conditionalApiUserId);
            return new CurrencyConfigDto
            {
                DefaultCurrencyId = config.CurrencyId,
                DefaultCurrency = AutoMapper.Mapper.Map<Currency, CurrencyDto>(DataStore.Find<Currency>(config.CurrencyId))
            };
        }

        public bool UpdateCurrencyConfig(CurrencyConfigDto input, int levelCode)
        {
            // The currency is checked first, so an unknown id returns false before the level is
            // even looked at.
            return DataStore.Find<Currency>(input.DefaultCurrencyId) != null && SetGlobal(levelCode, c => c.CurrencyId = input.DefaultCurrencyId);
        }

        public bool AddTaxRule(TaxRuleDto input, int? conditionalApiUserId, int levelCode)
        {
            // Rule names must be unique per owner; the same name may exist for another owner or
            // globally.
            if (DataStore.Find<TaxRuleDto>(r => r.OwnerId == conditionalApiUserId && r.TaxRuleName == input.TaxRuleName) != null)
            {
                return false;
            }
            // The rule belongs to the caller; an administrator (null) adds a global rule.
            input.OwnerId = conditionalApiUserId;
            DataStore.Insert(input);
            return true;
        }

        public bool UpdateTaxRule(TaxRuleDto input, int taxRuleId, int levelCode)
        {
            var rule = DataStore.Find<TaxRuleDto>(taxRuleId);
            // Global rules change only at AdminLevel; owner rules change at any level.
            if (rule == null || (rule.OwnerId == null && levelCode != AdminLevel))
            {
                return false;
            }
            // The id and the owner come from the stored rule, so the input cannot move a rule to
            // another owner.
            input.Id = taxRuleId;
            input.OwnerId = rule.OwnerId;
            return DataStore.Update(input);
        }

        public TaxRuleDto GetTaxRuleDetails(int taxRuleId)
        {
            return DataStore.Find<TaxRuleDto>(taxRuleId);
        }

        public List<TaxRuleDto> GetAllTaxRules(bool ownerTaxRules, int? conditionalApiUserId)
        {
            // With ownerTaxRules, only the caller's rules come back, without the global ones;
            // otherwise only the global rules come back.
            return DataStore.Where<TaxRuleDto>(r => ownerTaxRules ? r.OwnerId != null && r.OwnerId == conditionalApiUserId : r.OwnerId == null);
        }

        public bool DeleteTaxRule(int taxRuleId)
        {
            return DataStore.Delete<TaxRuleDto>(taxRuleId);
        }

        public bool CheckVaildTaxRule(int ruleId)
        {
            return DataStore.Find<TaxRuleDto>(ruleId) != null;
        }

        public Currency GetCurrencyDetails(int currencyId)
        {
            return DataStore.Find<Currency>(currencyId);
        }

        public List<Currency> GetCurrencies(int? conditionalApiUserId, CurrencySearchDto searchDto)
        {
            // A null search is replaced by a default one, whose paging is whatever
            // CurrencySearchDto sets.
            searchDto = searchDto ?? new CurrencySearchDto();
            return DataStore.Where<Currency>(c => c.Code.Matches(searchDto.SearchKeyword)).Page(searchDto.PageNo, searchDto.PageSize);
        }

        public bool UpdateCurrency(CurrencyDto currencyDto, int currencyId, int levelCode)
        {
            var currency = DataStore.Find<Currency>(currencyId);
            // Refused unless the currency exists, the caller is at AdminLevel and the exchange
            // rate is above 0.
            if (currency == null || levelCode != AdminLevel || currencyDto == null || currencyDto.ExchangeRate <= 0)
            {
                return false;
            }
            // A null Symbol keeps the current one, while the rate is always replaced.
            currency.Symbol = currencyDto.Symbol ?? currency.Symbol;
            currency.ExchangeRate = currencyDto.ExchangeRate;
            return DataStore.Update(currency);
        }

        public List<RecurringDuration> GetRecurringDurationList(string recurringType, int? conditionalApiUserId)
        {
            // Returns the global durations plus the caller's own, with the type matched ignoring
            // case, ordered shortest first by Months.
            return DataStore.Where<RecurringDuration>(d => string.Equals(d.RecurringType, recurringType, StringComparison.OrdinalIgnoreCase)
                && (d.OwnerId == null || d.OwnerId == conditionalApiUserId)).OrderBy(d => d.Months).ToList();
        }

        public bool AddRecurring(RecurringDurationDto input, int levelCode)
        {
            // A pair of type and month count may exist only once. The new duration has no owner,
            // so it is global.
            if (levelCode != AdminLevel || DataStore.Find<RecurringDuration>(d => d.RecurringType == input.RecurringType && d.Months == input.Months) != null)
            {
                return false;
            }
            DataStore.Insert(new RecurringDuration { RecurringType = input.RecurringType, DisplayName = input.DisplayName, Months = input.Months });
            return true;
        }

        public bool UpdateRecurring(RecurringDurationDto input, int recurringDurationId, int levelCode)
        {
            var duration = DataStore.Find<RecurringDuration>(recurringDurationId);
            if (duration == null || levelCode != AdminLevel)
            {
                return false;
            }
            // All three fields are overwritten from the input.
            duration.RecurringType = input.RecurringType;
            duration.DisplayName = input.DisplayName;
            duration.Months = input.Months;
            return DataStore.Update(duration);
        }

        public RecurringDuration GetRecurringDurationDetails(int recurringDurationId, int? conditionalApiUserId)
        {
            // A duration is visible when it is global or the caller's own.
            return DataStore.Find<RecurringDuration>(d => d.Id == recurringDurationId && (d.OwnerId == null || d.OwnerId == conditionalApiUserId));
        }

        /// <summary>
        /// A duration an item is still sold for is kept.
        /// </summary>
        public bool DeleteRecurring(int recurringDurationId, int? conditionalApiUserId)
        {
            // The delete runs only when no item uses the duration, and only on a row whose owner
            // equals the caller. So an administrator (null) deletes only global durations. Returns
            // false when nothing was deleted.
            return DataStore.Find<ItemRecurringDuration>(i => i.RecurringDurationId == recurringDurationId) == null
                && DataStore.Delete<RecurringDuration>(d => d.Id == recurringDurationId && d.OwnerId == conditionalApiUserId) > 0;
        }

        public List<ItemRecurringDuration> GetItemRecurringDurations(int sourceItemId, string sourceItemType, int ownerId, int? conditionalApiUserId)
        {
            // The item type is matched ignoring case.
            return DataStore.Where<ItemRecurringDuration>(i => i.SourceItemId == sourceItemId
                && string.Equals(i.SourceItemType, sourceItemType, StringComparison.OrdinalIgnoreCase));
        }
    }
}
