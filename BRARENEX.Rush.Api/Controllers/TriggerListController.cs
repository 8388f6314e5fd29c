using System;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using BRARENEX.DAL;
using BRARENEX.Web.Models.Triggers;

namespace BRARENEX.Rush.Api.Controllers
{
    /// <summary>
    /// What the trigger screens share: a list of the store's triggers, and the answer of a form
    /// that the screen's script reads (data.uri, the page to go to next).
    /// </summary>
    public abstract class TriggerListController : Controller
    {
        /// <summary>
        /// The list's view; its script asks for the rows of the page as JSON.
        /// </summary>
        protected ActionResult Listed(TriggersModel model, Func<TriggerModel, bool> scope)
        {
            var triggers = DataStore.Where(scope).SortBy(model.OrderBy, null).ToList();
            model.PageCount = (triggers.Count + model.PageSize - 1) / Math.Max(model.PageSize, 1);
            if (!Request.IsAjaxRequest())
            {
                return PartialView("_List", model);
            }
            return Json(new TriggerActionsModel
            {
                Page = model.Page,
                PageSize = model.PageSize,
                PageCount = model.PageCount,
                OrderBy = model.OrderBy,
                TotalRecords = triggers.Count,
                TriggerActions = triggers.Page(model.Page, model.PageSize).Select(t => new TriggerActionModel
                {
                    Id = t.Id,
                    EventType = t.EventType,
                    BroadcastSending = t.BroadcastSending.ToString(),
                    StartDate = t.StartDate.HasValue ? t.StartDate.Value.ToString("yyyy-MM-dd") : ""
                }).ToList()
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes the selected triggers of the list's scope; a selection of none is refused.
        /// </summary>
        protected ActionResult DeleteSelected(int[] ids, Func<TriggerModel, bool> scope, string listUri)
        {
            if (ids == null || ids.Length == 0)
            {
                return Refused("No trigger is selected.");
            }
            DataStore.Delete<TriggerModel>(t => ids.Contains(t.Id) && scope(t));
            return Next(listUri);
        }

        protected ActionResult Next(string uri)
        {
            return Json(new { uri = uri });
        }

        protected ActionResult Refused(string message)
        {
            return new HttpStatusCodeResult((int)HttpStatusCode.BadRequest, message);
        }
    }
}
