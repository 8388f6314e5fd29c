/*
 * Lists and deletes the triggers of one template of one account, keyed on the account and template
 * ids of the request.
 */
using System.Web.Mvc;
using BRARENEX.DAL;
using BRARENEX.Web.Models.Triggers;

namespace BRARENEX.Rush.Api.Controllers
{
    /// <summary>
    /// The list of the triggers of one template of an account, under the template's name.
    /// </summary>
    public class TriggerActionsController : TriggerListController
    {
        [HttpGet]
        public ActionResult List(TriggersModel model)
        {
            var template = DataStore.Find<TriggersModel>(t => t.AccountId == model.AccountId && t.TemplateId == model.TemplateId);
            // No stored record for the pair gives 404 before any listing.
            if (template == null)
            {
                return HttpNotFound();
            }
            model.VersionName = template.VersionName;
            return Listed(model, t => t.AccountId == model.AccountId && t.TemplateId == model.TemplateId);
        }

        [HttpPost]
        public ActionResult DeleteItems(int accountId, int templateId, int[] ids)
        {
            // Deletion is limited to the same account and template, and the list URL of that pair
            // is passed on.
            return DeleteSelected(ids, t => t.AccountId == accountId && t.TemplateId == templateId, Url.Action("List", new { accountId, templateId }));
        }
    }
}
