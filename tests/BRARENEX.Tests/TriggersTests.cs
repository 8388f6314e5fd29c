/*
 * Tests the exchange trigger API: adding, searching, updating and deleting triggers, their scoping
 * to the caller, and the reference data of entities, tags and actions they point at. The ids used
 * follow that data: entity 1 has actions 1 and 2, and action 3 is used with entity 2.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class TriggersTests
    {
        [Fact]
        public void A_trigger_is_added_listed_updated_read_and_deleted()
        {
            using (var api = new Api())
            {
                var added = api.Post("exchange/triggers", new { TriggerName = "Quota alert", TriggerEntityId = 1, TriggerActionId = 1 });
                api.Post("exchange/triggers", new { TriggerName = "Expiry", TriggerEntityId = 2, TriggerActionId = 3 });
                var found = api.Get("exchange/triggers?SearchKeyword=quota");
                // The keyword "quota" matches only "Quota alert", so the search ignores case.
                Assert.Equal(1, (int)found["TriggersCount"]);
                Assert.Equal("Quota alert", (string)found["TriggersList"][0]["TriggerName"]);

                var id = (int)added["TriggerId"];
                // The PUT body repeats the id from the path and moves the trigger to action 2 of
                // the same entity 1.
                api.Put("exchange/triggers/" + id, new { TriggerId = id, TriggerName = "Quota full", TriggerEntityId = 1, TriggerActionId = 2 });
                Assert.Equal("Quota full", (string)api.Get("exchange/triggers/" + id)["TriggerName"]);

                api.Delete("exchange/triggers/" + id);
                Assert.Equal(HttpStatusCode.OK, api.Status);
                api.Get("exchange/triggers/" + id);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                // Only the "Expiry" trigger is left.
                Assert.Equal(1, (int)api.Get("exchange/triggers")["TriggersCount"]);
            }
        }

        [Fact]
        public void Triggers_are_scoped_to_their_owner()
        {
            using (var api = new Api())
            {
                api.Post("exchange/triggers", new { TriggerName = "Expiry", TriggerEntityId = 2, TriggerActionId = 3 });
                // The trigger was added without the customer token, so the customer does not see
                // it in the list, and deleting it as the customer answers NotFound.
                Assert.Equal(0, (int)api.Get("exchange/triggers", Api.CustomerToken)["TriggersCount"]);
                api.Delete("exchange/triggers/1", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void An_action_of_another_entity_is_refused()
        {
            using (var api = new Api())
            {
                api.Post("exchange/triggers", new { TriggerName = "Expiry", TriggerEntityId = 2, TriggerActionId = 1 });
                // Action 1 belongs to entity 1, so pairing it with entity 2 is refused.
                Assert.Equal(HttpStatusCode.BadRequest, api.Status);
            }
        }

        [Fact]
        public void Entities_tags_and_actions_come_from_the_reference_data()
        {
            using (var api = new Api())
            {
                Assert.Equal(2, api.Get("exchange/triggers/entities").Count());
                var tags = api.Get("exchange/triggers/tags/2?SearchKeyword=expir");
                // Only one tag of entity 2 matches "expir".
                Assert.Equal("{DaysToExpiry}", (string)tags.Single()["Tag"]);
                // Entity 1 has two actions, the 1 and 2 used by the first test.
                Assert.Equal(2, api.Get("exchange/triggers/actions/1").Count());
            }
        }
    }
}
