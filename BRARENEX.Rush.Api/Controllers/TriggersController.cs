/*
 * Handles an account's triggers. The GET form loads a new or stored trigger, and the POST form
 * inserts or updates it, then answers with the next page's URI as JSON. List and DeleteItems pass
 * an account-scoped filter to the base class's Listed and DeleteSelected. Delete shows a modal
 * that confirms removing one trigger, and its POST removes it.
 */
using System.Linq;
using System.Web.Mvc;
using BRARENEX.DAL;
using BRARENEX.Web.Models.Triggers;

namespace BRARENEX.Rush.Api.Controllers
{
    /// <summary>
    /// The trigger form of a template, the list of an account's triggers and the delete modal.
    /// </summary>
    public class TriggersController : TriggerListController
    {
        [HttpGet]
        public ActionResult Form(int accountId, int templateId, int id = 0)
        {
            // An id of 0 starts a new trigger, which is not stored yet. Any other id finds a
            // trigger only within this account, so another account's id gives 404.
            var trigger = id == 0
                ? new TriggerModel { AccountId = accountId, TemplateId = templateId }
                : DataStore.Find<TriggerModel>(t => t.Id == id && t.AccountId == accountId);
            if (trigger == null)
            {
                return HttpNotFound();
            }
            return View("Form", trigger);
        }

        /// <summary>
        /// Adds the trigger, or updates the account's trigger of that id; then the template's list.
        /// </summary>
        [HttpPost]
        public ActionResult Form(TriggerModel model)
        {
            if (!ModelState.IsValid)
            {
                // Every field's errors are joined by spaces into one 400 message.
                return Refused(string.Join(" ", ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage)));
            }
            // Id 0 inserts. Any other id must already belong to the model's account before it is
            // updated.
            if (model.Id == 0)
            {
                DataStore.Insert(model);
            }
            else if (DataStore.Find<TriggerModel>(t => t.Id == model.Id && t.AccountId == model.AccountId) == null)
            {
                return HttpNotFound();
            }
            else
            {
                DataStore.Update(model);
            }
            return Next(Url.Action("List", "TriggerActions", new { model.AccountId, model.TemplateId }));
        }

        [HttpGet]
        public ActionResult List(TriggersModel model)
        {
            return Listed(model, t => t.AccountId == model.AccountId);
        }

        [HttpPost]
        public ActionResult DeleteItems(int accountId, int templateId, int[] ids)
        {
            // The account scope is ANDed into the delete, so selected ids of other accounts stay
            // untouched.
            return DeleteSelected(ids, t => t.AccountId == accountId, Url.Action("List", new { accountId, templateId }));
        }

        [HttpGet]
        public ActionResult Delete(int selectedTriggerId)
        {
            var trigger = DataStore.Find<TriggerModel>(selectedTriggerId);
            if (trigger == null)
            {
                return HttpNotFound();
            }
            return PartialView("_Delete", trigger);
        }

        /// <summary>
        /// ActionName lets this POST share the "Delete" route with the GET above, whose C#
        /// signature is identical.
        /// </summary>
        [HttpPost]
        [ActionName("Delete")]
        public ActionResult ConfirmDelete(int selectedTriggerId)
        {
            var trigger = DataStore.Find<TriggerModel>(selectedTriggerId);
            if (trigger == null)
            {
                return HttpNotFound();
            }
            DataStore.Delete<TriggerModel>(selectedTriggerId);
            // AccountId and TemplateId come from the trigger found before deleting it.
            return Next(Url.Action("List", new { trigger.AccountId, trigger.TemplateId }));
        }
    }
}
