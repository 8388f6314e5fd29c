/*
 * Manages Exchange dynamic distribution lists: the rules stay with the list in the panel's
 * DataStore, and SetRules joins them into one RecipientFilter, sets it on the Exchange server and
 * then stores the rules. Create, delete and property calls go through the generic list base with
 * the kind DynamicDistributionGroup. Reading rules combines the stored rules with the filter read
 * live from the server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Dynamic distribution lists: the panel keeps their rules, and the Exchange server the
    /// recipient filter the rules make.
    /// </summary>
    public class ExchangeDynamicDistributionListTransaction : ExchangeListTransaction<ExchangeDynamicListDto>, IExchangeDynamicDistributionListTransaction
    {
        public ExchangeDynamicDistributionListTransaction() : base("DynamicDistributionGroup")
        {
        }

        public bool AddExchangeDynamicDistributionList(ExchangeDynamicListDto input)
        {
            var rules = input.Rules ?? new List<ExchangeDynamicListRuleDto>();
            // The list is created with no rules, so the rules are stored only after SetRules has
            // set their filter; if Create fails they are never applied.
            input.Rules = new List<ExchangeDynamicListRuleDto>();
            if (!Create(input))
            {
                return false;
            }
            SetRules(input, rules);
            return true;
        }

        public HttpResponseMessage DeleteExchangeDynamicDistributionList(int distributionListId)
        {
            return Delete(distributionListId);
        }

        public ExchangeDynamicListRulesDto GetDynamicListRules(int distributionListId)
        {
            var list = Find(distributionListId);
            return new ExchangeDynamicListRulesDto
            {
                Rules = list.Rules,
                RecipientFilter = ExchangeRecipients.Read<ExchangeDynamicListRulesDto>(ManagedServers.Exchange, "Get-" + Kind, list.Alias).RecipientFilter
            };
        }

        public HttpResponseMessage UpdateDynamicListRules(int distributionListId, ExchangeDynamicListRulesDto rulesDto)
        {
            SetRules(Find(distributionListId), rulesDto.Rules);
            return Done();
        }

        public HttpResponseMessage RemoveDynamicListRule(int distributionListId, ExchangeDynamicListRuleRemoveDto ruleDto)
        {
            var list = Find(distributionListId);
            // A rule must match Property, Operator and Value exactly, case included; only the
            // first match is removed.
            var rule = list.Rules.FirstOrDefault(r => r.Property == ruleDto.Property && r.Operator == ruleDto.Operator && r.Value == ruleDto.Value);
            if (rule == null)
            {
                throw new SystemLevelException("The list has no such rule.", ErrorCodes.NotFound);
            }
            list.Rules.Remove(rule);
            SetRules(list, list.Rules);
            return Done();
        }

        /// <summary>
        /// All rules must hold: the filter joins them with -and.
        /// </summary>
        private void SetRules(ExchangeDynamicListDto list, List<ExchangeDynamicListRuleDto> rules)
        {
            // E.g. rules (Department, -eq, Sales) and (City, -eq, O'Neil) give "(Department -eq
            // 'Sales') -and (City -eq 'O''Neil')". Single quotes in values are doubled and a null
            // value becomes ''; property and operator are inserted as given. An empty rule list
            // gives an empty filter.
            var filter = string.Join(" -and ", rules.Select(r => "(" + r.Property + " " + r.Operator + " '" + (r.Value ?? "").Replace("'", "''") + "')"));
            ManagedServers.Run(ManagedServers.Exchange, "Set-" + Kind, new { Identity = list.Alias, RecipientFilter = filter });
            // The rules are stored only after the server call returns, so a failing Set leaves the
            // stored rules unchanged.
            list.Rules = rules;
            DataStore.Update(list);
        }

        public ExchangeDynamicListAdvPropDto GetDynamicListAdvProp(int distributionListId)
        {
            return Properties<ExchangeDynamicListAdvPropDto>(distributionListId);
        }

        public ExchangeDynamicListAdvPropDto UpdateDynamicListAdvProp(int distributionListId, ExchangeDynamicListAdvPropDto propDto)
        {
            return SetProperties(distributionListId, propDto);
        }
    }
}
