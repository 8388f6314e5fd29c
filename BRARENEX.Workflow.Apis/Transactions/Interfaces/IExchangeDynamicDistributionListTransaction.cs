/*
 * Adds dynamic distribution lists to the shared list operations. It creates and deletes them,
 * reads, replaces and removes their membership rules, and reads and updates their advanced
 * properties, all keyed by distributionListId.
 */
using System.Net.Http;
using BRARENEX.Workflow.Apis.Models.Exchange;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IExchangeDynamicDistributionListTransaction : IExchangeListTransaction
    {
        bool AddExchangeDynamicDistributionList(ExchangeDynamicListDto input);
        HttpResponseMessage DeleteExchangeDynamicDistributionList(int distributionListId);
        ExchangeDynamicListRulesDto GetDynamicListRules(int distributionListId);
        HttpResponseMessage UpdateDynamicListRules(int distributionListId, ExchangeDynamicListRulesDto rulesDto);
        /// <summary>
        /// Takes a single rule in its own dto, while UpdateDynamicListRules takes the whole rules
        /// dto.
        /// </summary>
        HttpResponseMessage RemoveDynamicListRule(int distributionListId, ExchangeDynamicListRuleRemoveDto ruleDto);
        ExchangeDynamicListAdvPropDto GetDynamicListAdvProp(int distributionListId);
        ExchangeDynamicListAdvPropDto UpdateDynamicListAdvProp(int distributionListId, ExchangeDynamicListAdvPropDto propDto);
    }
}
