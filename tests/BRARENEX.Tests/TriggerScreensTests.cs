/*
 * Drives the trigger screens' MVC controllers directly, without a web server. Each test checks the
 * view name, model, JSON data or status an action returns, together with the triggers left in
 * DataStore. Screen builds a controller on a fake request whose route and UrlHelper use
 * _api.Routes, so generated URLs follow the application's routes. Add saves through the form
 * action and reads the new id back from DataStore; the tests use it to seed rows before listing or
 * deleting them.
 */
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using BRARENEX.DAL;
using BRARENEX.Rush.Api.Controllers;
using BRARENEX.Web.Models.Triggers;
using Xunit;

namespace BRARENEX.Tests
{
    /// <summary>
    /// The trigger screens through their MVC controllers: the view each answers and its model.
    /// </summary>
    public class TriggerScreensTests
    {
        private readonly Api _api = new Api();

        /// <summary>
        /// The controller on a request; the lists' script asks with X-Requested-With.
        /// </summary>
        private T Screen<T>(bool fromScript = false) where T : Controller, new()
        {
            // The third argument is the query string. MVC's IsAjaxRequest also looks for
            // X-Requested-With there, so this flag makes the controller answer as it would to the
            // list's script.
            var request = new HttpRequest("", "http://localhost/", fromScript ? "X-Requested-With=XMLHttpRequest" : "");
            var context = new HttpContextWrapper(new HttpContext(request, new HttpResponse(new StringWriter())));
            var route = new RouteData();
            // For example, TriggersController gives the route value "Triggers".
            route.Values["controller"] = typeof(T).Name.Replace("Controller", "");
            var controller = new T();
            controller.ControllerContext = new ControllerContext(context, route, controller);
            // The actions need this UrlHelper to build the "uri" they return.
            controller.Url = new UrlHelper(new RequestContext(context, route), _api.Routes);
            return controller;
        }

        private static string Uri(ActionResult result)
        {
            // Reads the "uri" property off the object held in the JsonResult; RouteValueDictionary
            // turns that object's properties into keys.
            return (string)new RouteValueDictionary(((JsonResult)result).Data)["uri"];
        }

        private int Add(int templateId, string eventType)
        {
            Screen<TriggersController>().Form(new TriggerModel { AccountId = 1, TemplateId = templateId, EventType = eventType });
            // The highest id is taken as the new trigger's, so ids must rise as triggers are
            // added.
            return DataStore.All<TriggerModel>().Max(t => t.Id);
        }

        private TriggerActionsModel Rows(ActionResult result)
        {
            // Used for list actions called from script, which answer with JSON carrying the rows
            // instead of a partial view.
            return (TriggerActionsModel)((JsonResult)result).Data;
        }

        [Fact]
        public void The_form_opens_new_and_existing_and_saves_an_add_then_an_update()
        {
            using (_api)
            {
                var form = (ViewResult)Screen<TriggersController>().Form(1, 1);
                Assert.Equal("Form", form.ViewName);
                // With no trigger id, the form opens a new, unsaved model whose Id is 0.
                Assert.Equal(0, ((TriggerModel)form.Model).Id);

                var saved = Screen<TriggersController>().Form(new TriggerModel { AccountId = 1, TemplateId = 1, EventType = "InvoiceOverdue" });
                Assert.Equal("/TriggerActions/List?AccountId=1&TemplateId=1", Uri(saved));
                var id = DataStore.All<TriggerModel>().Single().Id;
                // Saving a model with an existing Id updates that trigger rather than adding one,
                // as the read on the next line shows.
                Screen<TriggersController>().Form(new TriggerModel { Id = id, AccountId = 1, TemplateId = 1, EventType = "InvoicePaid" });
                var existing = (ViewResult)Screen<TriggersController>().Form(1, 1, id);
                Assert.Equal("InvoicePaid", ((TriggerModel)existing.Model).EventType);

                // Account 2 does not own the trigger, so both opening and saving it answer
                // NotFound.
                Assert.IsType<HttpNotFoundResult>(Screen<TriggersController>().Form(2, 1, id));
                Assert.IsType<HttpNotFoundResult>(Screen<TriggersController>().Form(new TriggerModel { Id = id, AccountId = 2, TemplateId = 1, EventType = "X" }));
            }
        }

        [Fact]
        public void The_list_of_triggers_opens_and_deletes_the_selected_ones()
        {
            using (_api)
            {
                var first = Add(1, "InvoiceOverdue");
                var second = Add(2, "DomainExpiring");
                Add(2, "AccountCreated");
                var list = (PartialViewResult)Screen<TriggersController>().List(new TriggersModel { AccountId = 1, PageSize = 2 });
                Assert.Equal("_List", list.ViewName);
                // Three triggers of account 1 with PageSize 2 make two pages.
                Assert.Equal(2, ((TriggersModel)list.Model).PageCount);
                var rows = Rows(Screen<TriggersController>(true).List(new TriggersModel { AccountId = 1, OrderBy = "EventType" }));
                Assert.Equal(3, rows.TotalRecords);
                // Ordered by EventType, "AccountCreated" sorts first of the three.
                Assert.Equal("AccountCreated", rows.TriggerActions[0].EventType);

                Screen<TriggersController>().DeleteItems(1, 1, new[] { first, second });
                Assert.Single(DataStore.All<TriggerModel>());
                var none = (HttpStatusCodeResult)Screen<TriggersController>().DeleteItems(1, 1, new int[0]);
                // Deleting with an empty id list is a bad request, 400, rather than doing nothing.
                Assert.Equal(400, none.StatusCode);
            }
        }

        [Fact]
        public void The_list_of_a_templates_triggers_shows_its_name_and_deletes_only_its_own()
        {
            using (_api)
            {
                var own = Add(1, "InvoiceOverdue");
                var other = Add(2, "DomainExpiring");
                var list = (PartialViewResult)Screen<TriggerActionsController>().List(new TriggersModel { AccountId = 1, TemplateId = 1 });
                // VersionName comes from template 1 in the seeded data.
                Assert.Equal("Welcome v1", ((TriggersModel)list.Model).VersionName);
                Assert.Equal(own, Rows(Screen<TriggerActionsController>(true).List(new TriggersModel { AccountId = 1, TemplateId = 1 })).TriggerActions.Single().Id);
                // Template 9 does not exist, so its list answers NotFound.
                Assert.IsType<HttpNotFoundResult>(Screen<TriggerActionsController>().List(new TriggersModel { AccountId = 1, TemplateId = 9 }));

                // Both ids are passed, but only the trigger of template 1 is deleted; the one of
                // template 2 stays.
                Screen<TriggerActionsController>().DeleteItems(1, 1, new[] { own, other });
                Assert.Equal(other, DataStore.All<TriggerModel>().Single().Id);
            }
        }

        [Fact]
        public void The_delete_modal_opens_and_confirms_the_delete()
        {
            using (_api)
            {
                var id = Add(1, "InvoiceOverdue");
                var modal = (PartialViewResult)Screen<TriggersController>().Delete(id);
                Assert.Equal("_Delete", modal.ViewName);
                Assert.Equal(id, ((TriggerModel)modal.Model).Id);
                // Confirming deletes the trigger and returns the URI of the triggers list for that
                // account and template.
                Assert.Equal("/Triggers/List?AccountId=1&TemplateId=1", Uri(Screen<TriggersController>().ConfirmDelete(id)));
                Assert.Empty(DataStore.All<TriggerModel>());
                // A second confirm finds nothing and answers NotFound.
                Assert.IsType<HttpNotFoundResult>(Screen<TriggersController>().ConfirmDelete(id));
            }
        }
    }
}
