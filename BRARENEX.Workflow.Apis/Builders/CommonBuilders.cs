/*
 * Returns a conditional action's result text, as ActionEnumHelper.ConditionText builds it from the
 * condition type and outcome.
 */
using BRARENEX.Common.Helpers;

namespace BRARENEX.Workflow.Apis.Builders
{
    public static class CommonBuilders
    {
        public static string GetConditionalApiResponseText(ConditionalTypes type, bool result)
        {
            return ActionEnumHelper.ConditionText(type, result);
        }
    }
}
