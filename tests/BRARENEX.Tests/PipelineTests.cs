/*
 * Checks behaviour that every route shares: token checks, body validation, and the audit log,
 * which api.Stored() exposes as stored data keyed by record type.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class PipelineTests
    {
        [Fact]
        public void A_call_without_a_known_token_is_refused()
        {
            using (var api = new Api())
            {
                // A missing token and an unrecognised one are both refused with Unauthorized.
                api.Get("exchange/triggers", token: null);
                Assert.Equal(HttpStatusCode.Unauthorized, api.Status);
                api.Get("permissions/DOMAIN_ACCESS", token: "no-such-token");
                Assert.Equal(HttpStatusCode.Unauthorized, api.Status);
            }
        }

        [Fact]
        public void A_missing_or_invalid_body_is_refused_and_not_audited()
        {
            using (var api = new Api())
            {
                // A null body is BadRequest before any action runs. A body with a missing field is
                // BadRequest too, with errors keyed by the parameter path, such as
                // "input.TriggerName".
                api.Post("virtualization/mac-addresses", null);
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                var errors = api.Post("exchange/triggers", new { TriggerEntityId = 1, TriggerActionId = 1 });
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
                Assert.NotNull(errors["ModelState"]["input.TriggerName"]);
                // Neither refused request leaves an audit entry, so no AuditLogDto records exist
                // at all.
                Assert.Null(api.Stored()["AuditLogDto"]);
            }
        }

        [Fact]
        public void An_audited_action_stores_who_did_what_to_which_record()
        {
            using (var api = new Api())
            {
                api.Post("exchange/triggers", new { TriggerName = "Expiry", TriggerEntityId = 2, TriggerActionId = 3 });
                api.Delete("exchange/triggers/1");
                // Entries are stored in call order. The add records the trigger's name as
                // CustomFieldValue, and the delete records the route id as the string "1" along
                // with the caller's UserId, 1 for the admin token.
                var entries = api.Stored()["AuditLogDto"].ToList();
                Assert.Equal(2, entries.Count);
                Assert.Equal("AddTrigger", (string)entries[0]["Action"]);
                Assert.Equal("Expiry", (string)entries[0]["CustomFieldValue"]);
                Assert.Equal("1", (string)entries[1]["RecordId"]);
                Assert.Equal(1, (int)entries[1]["UserId"]);
            }
        }
    }
}
