/*
 * Tests the caller's single log rotation setting, which POST adds, PUT changes and DELETE removes,
 * each through a fresh Api.
 */
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class LogRotationsTests
    {
        [Fact]
        public void The_callers_log_rotation_is_added_read_updated_and_deleted()
        {
            using (var api = new Api())
            {
                api.Post("log-rotation", new { Period = "Weekly", KeepFiles = 4 });
                Assert.Equal("Weekly", (string)api.Get("log-rotation")["Period"]);
                // The setting belongs to the admin who posted it, so the customer finds none.
                api.Get("log-rotation", Api.CustomerToken);
                Assert.Equal(HttpStatusCode.NotFound, api.Status);

                // Changes KeepFiles and sets Compress, which the POST left out.
                api.Put("log-rotation", new { Period = "Daily", KeepFiles = 7, Compress = true });
                var updated = api.Get("log-rotation");
                Assert.Equal(7, (int)updated["KeepFiles"]);
                Assert.True((bool)updated["Compress"]);

                api.Delete("log-rotation");
                api.Get("log-rotation");
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
            }
        }

        [Fact]
        public void A_second_setting_conflicts_and_a_missing_one_cannot_be_updated()
        {
            using (var api = new Api())
            {
                // PUT only changes an existing setting, so before any POST it gives 404.
                api.Put("log-rotation", new { Period = "Daily", KeepFiles = 7 });
                Assert.Equal(HttpStatusCode.NotFound, api.Status);
                api.Post("log-rotation", new { Period = "Daily", KeepFiles = 7 });
                // A caller keeps at most one setting, so a second POST conflicts even with other
                // values.
                api.Post("log-rotation", new { Period = "Monthly", KeepFiles = 2 });
                Assert.Equal(HttpStatusCode.Conflict, api.Status);
            }
        }
    }
}
