/*
 * Checks the Skype response-group workflow endpoints end to end. The constructor creates one
 * workflow for an organization. Each test then changes it through a sub-path of its REST resource
 * and compares the API's answer with what the remote Skype server reports through
 * Get-CsRgsWorkflow. Refused calls are judged by _api.Status after the call, not by their return
 * values. xUnit builds a new instance for each test, so every test starts from its own freshly
 * posted workflow and releases the Api in Dispose afterwards.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRARENEX.Tests
{
    public class SkypeWorkflowTests : IDisposable
    {
        /// <summary>
        /// Shared by the constructor, the helpers and every test, and released in Dispose.
        /// </summary>
        private readonly Api _api = new Api();
        private readonly int _organizationId;
        private readonly int _id;

        public SkypeWorkflowTests()
        {
            _organizationId = SkypeUserTests.Organization(_api);
            // The id is read from the lowercase "id" key of the creation response. The last test
            // relies on this name and this PrimaryUri being already taken.
            _id = (int)_api.Post("skype/workflows", new { OrganizationId = _organizationId, WorkflowName = "Help desk", PrimaryUri = "help@contoso.com" })["id"];
        }

        private JToken OnServer()
        {
            // Looks the workflow up on the server by its primary SIP address, so each call reads
            // the server state afresh. The [0] index assumes the command returns at least one
            // match.
            return JToken.FromObject(_api.Remote("skype-01", "Get-CsRgsWorkflow", new { Identity = "sip:help@contoso.com" })[0]);
        }

        private string Path(string rest = "")
        {
            // For example, rest "/settings" with id 7 gives "skype/workflows/7/settings"; an empty
            // rest addresses the workflow itself.
            return "skype/workflows/" + _id + rest;
        }

        public void Dispose()
        {
            _api.Dispose();
        }

        [Fact]
        public void Workflows_are_added_listed_read_and_deleted()
        {
            Assert.Equal("Help desk", (string)OnServer()["Name"]);
            Assert.Equal(_id, (int)_api.Get("skype/workflows?SearchTerm=help&OrganizationId=" + _organizationId)["Items"].Single()["Id"]);
            Assert.Equal("help@contoso.com", (string)_api.Get(Path())["PrimaryUri"]);
            _api.Delete(Path());
            // After the delete, the server must hold no workflow for the organization, since this
            // test's workflow was its only one.
            Assert.Empty(_api.Remote("skype-01", "Get-CsRgsWorkflow", new { Organization = "contoso" }));
            _api.Get(Path());
            // The read returns nothing useful; the status of that last call is what shows the
            // workflow is gone.
            Assert.Equal(HttpStatusCode.NotFound, _api.Status);
        }

        [Fact]
        public void General_settings_are_read_and_written()
        {
            _api.Put(Path("/settings"), new { WorkflowName = "Service desk", LineUri = "tel:+15550110", Language = "en-US" });
            Assert.Equal("tel:+15550110", (string)OnServer()["LineUri"]);
            Assert.Equal("Service desk", (string)_api.Get(Path("/settings"))["WorkflowName"]);
        }

        [Fact]
        public void Activation_federation_and_anonymity_are_flagged()
        {
            _api.Put(Path("/activation"), new { Status = true });
            _api.Put(Path("/federation"), new { Status = true });
            _api.Put(Path("/anonymity"), new { Status = true });
            // OnServer runs three separate remote lookups here, and && stops at the first false
            // flag, so a failed assertion does not say which flag is missing.
            Assert.True((bool)OnServer()["Active"] && (bool)OnServer()["EnabledForFederation"] && (bool)OnServer()["Anonymous"]);
        }

        [Fact]
        public void An_ivr_asks_a_question_with_answers_on_their_own_keys()
        {
            _api.Put(Path("/ivr"), new { EnableIvr = true, Question = "Sales or support?", Answers = new[] { new { DtmfResponse = "1", Queue = "Sales" }, new { DtmfResponse = "2", Queue = "Support" } } });
            Assert.Equal("Sales or support?", (string)OnServer()["DefaultAction"]["Question"]);
            // Two answers on key "1" make the keys ambiguous, so this second write is refused with
            // BadRequest.
            _api.Put(Path("/ivr"), new { EnableIvr = true, Question = "Sales?", Answers = new[] { new { DtmfResponse = "1", Queue = "Sales" }, new { DtmfResponse = "1", Queue = "Support" } } });
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
        }

        [Fact]
        public void Managers_are_skype_users_of_the_organization()
        {
            var manager = SkypeUserTests.AddUser(_api, _organizationId, "alice");
            _api.Put(Path("/manager"), new { ManagerIds = new[] { manager } });
            Assert.Equal("sip:alice@contoso.com", (string)OnServer()["Managers"].Single());
            // 99 is not a Skype user of the organization, so the manager list is refused with
            // NotFound.
            _api.Put(Path("/manager"), new { ManagerIds = new[] { 99 } });
            Assert.Equal(HttpStatusCode.NotFound, _api.Status);
        }

        [Fact]
        public void Music_on_hold_is_the_default_or_a_file()
        {
            _api.Put(Path("/music-on-hold"), new { UseDefault = false, MusicFile = "jazz.wav" });
            Assert.Equal("jazz.wav", (string)OnServer()["CustomMusicOnHoldFile"]);
            // Turning the default off without naming a file leaves nothing to play, and the API
            // rejects it.
            _api.Put(Path("/music-on-hold"), new { UseDefault = false });
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
        }

        [Fact]
        public void A_workflow_needs_a_free_name_and_a_free_uri_on_a_sip_domain_of_the_organization()
        {
            // The same name as the constructor's workflow with a new URI gives Conflict. The
            // reverse, a new name on the taken URI, also gives Conflict. A free name and URI on a
            // domain that is not one of the organization's SIP domains gives PreconditionFailed
            // instead.
            _api.Post("skype/workflows", new { OrganizationId = _organizationId, WorkflowName = "Help desk", PrimaryUri = "help2@contoso.com" });
            Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            _api.Post("skype/workflows", new { OrganizationId = _organizationId, WorkflowName = "Sales", PrimaryUri = "help@contoso.com" });
            Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            _api.Post("skype/workflows", new { OrganizationId = _organizationId, WorkflowName = "Sales", PrimaryUri = "sales@fabrikam.com" });
            Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
        }
    }
}
