using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class AmazonVirtualMachineTests
    {
        private const string Vm = "amazon/virtual-machines/";

        /// <summary>
        /// A key pair (base64 of its PEMs), and "Known-Pass-1" encrypted with its public key.
        /// </summary>
        private const string PrivateKey = "LS0tLS1CRUdJTiBSU0EgUFJJVkFURSBLRVktLS0tLQpNSUlDWFFJQkFBS0JnUURKdWxyYitRMFk1bWhZektlcTlZYkVjR2RWQmRi"
            + "NTdvN0phNTVTU2NiTi9lNmhJNmc4Cml4UjBTbDZXeWE2bjVDMlBkQUtxMWgxVU43UXpheC9mNUllV2lPdEJUMDZhWTdBRENLUmRP"
            + "NHhSZjZWOU5XaXUKaXVqcnJOSzJGakNIRlVxQ21JTWtxTHdRV253SkdkYkNJZ2ZhTU9xaXk4SklWV3FRaWZpcGJQdVQwUUlEQVFB"
            + "QgpBb0dCQUlCU2JDUEw3Sm52VDJkVllEN3ZDbmlCTENvNG1jVEpETWx5RFBjNWVSNW1MdHNRVEorZXRUYzRhNjB0CnhFMkdaN2or"
            + "U2dnVVJmbmhxVjZnQVZteURORURHOEtRa2NsMjBvTlVSNkdUVmQyRS9QcFdkbEZOR3Z0aW9QeTUKRHF0ZUNnNWhva2J2cGV3dWdK"
            + "MEJQemxkbGFIL1BuZm5lckt2azgwUTRkeTJEaURGQWtFQTYrN3lVUEdVU2x2UgptTHpDT3RCNStmdEhTRmhoRjBYUVZNeUxsbW5P"
            + "NXNrL0NTbUUxTmg0NlNaNEd3blBEUHUwSWdDZDJvNUI0K3hDClFhYVU2RXg2UndKQkFOcmlwSFU5TzdENVRDTmhJeHNSakhQdkFN"
            + "VDBabzczdXBsd1V3MVY2WHNta2JiMElJL2MKOWUxY0FUK1NSWFJ4Z08zaFluSjBqbzU4b0J3QTZpMjU5U2NDUVFDUmJ0Tnp6ZGFK"
            + "RjV4VnVGVktCK1NJa2JwWgpBQkdwVk9HY3hCRnZnSDJIaVpvUHZjWWhwZWF5WVlJN3VJb25DS2o3Sk1JcFRQT1UyYmZsM0JlQ01s"
            + "SlZBa0FRCm9zc25FZmxZY1FvbFlqdWQwZzZmdlJtTTNwcHc0VWt3WWtZZHJGcnJmam55OHNrS3hodDI1OWc4Y2F5UHRoUzcKZjdi"
            + "UXhpVVRsVXRCOVp2V3o5eGZBa0FkTGJYVUFaSVA5Tk8wOTZFNmJtelpOaDNWN0srRG1IdmlpRFRyZG5MawpKaE9RekZyNDhHL21Y"
            + "dHMwTDg2TGpOZ1JlUXBDb1BzWi9yUTVMclVBS09tZQotLS0tLUVORCBSU0EgUFJJVkFURSBLRVktLS0tLQo=";
        private const string PublicKey = "LS0tLS1CRUdJTiBSU0EgUFVCTElDIEtFWS0tLS0tCk1JR0pBb0dCQU1tNld0djVEUmptYUZqTXA2cjFoc1J3WjFVRjF2bnVqc2xy"
            + "bmxKSnhzMzk3cUVqcUR5TEZIUksKWHBiSnJxZmtMWTkwQXFyV0hWUTN0RE5ySDkva2g1YUk2MEZQVHBwanNBTUlwRjA3akZGL3BY"
            + "MDFhSzZLNk91cwowcllXTUljVlNvS1lneVNvdkJCYWZBa1oxc0lpQjlvdzZxTEx3a2hWYXBDSitLbHMrNVBSQWdNQkFBRT0KLS0t"
            + "LS1FTkQgUlNBIFBVQkxJQyBLRVktLS0tLQo=";
        private const string KnownPasswordData = "mza4mzwgHQUgdnMFfADNuRxnbAAwm3fzMMtFVIhIyRqnBs31FJIjjYciMuUN44HW6902wSLaW6Rfv4m9Zeu4Vwjz02hEZG7EIi9iWq3Pceu+YYyRP+5EfURnfaGgOBI3Mz0i9/JpBsRwU5UBwSW1C7M6akTmO0OHyebXuRBx6R8=";

        private readonly Api _api = new Api();

        public AmazonVirtualMachineTests()
        {
            _api.Post("organizations/active-directory", new { SystemName = "contoso" });
            Add("web-01");
            Add("web-02");
        }

        private void Add(string name)
        {
            _api.Post(Vm, new { DisplayName = name, CloudOsTemplateId = 1, ProviderId = 1, OrganizationId = 1, OwnerId = 1, KeyName = "panel", PublicKeyMaterial = PublicKey });
        }

        private string Instance(int id)
        {
            return (string)_api.Get(Vm + id)["InstanceId"];
        }

        [Fact]
        public void Machines_are_run_listed_renamed_and_terminated()
        {
            using (_api)
            {
                Assert.Equal(new[] { "web-01", "web-02" }, _api.Get(Vm + "?OrganizationId=1")["Items"].Select(v => (string)v["DisplayName"]));
                var instance = Instance(1);
                Assert.Equal("ami-0a1b2c3d4e5f60718", (string)_api.Remote("aws-01", "Get-EC2Instance", new { Identity = instance }).Single()["ImageId"]);
                _api.Put(Vm + "1", new { DisplayName = "web-01b", CloudOsTemplateId = 1, ProviderId = 1, OrganizationId = 1, OwnerId = 1 });
                Assert.Equal("web-01b", (string)_api.Remote("aws-01", "Get-EC2Instance", new { Identity = instance }).Single()["Name"]);
                _api.Put(Vm + "1", new { DisplayName = "web-01b", CloudOsTemplateId = 1, ProviderId = 1, OrganizationId = 1, OwnerId = 2 });
                Assert.Equal(2, (int)_api.Get(Vm + "1")["OwnerId"]);
                _api.Put(Vm + "1", new { DisplayName = "web-01c", CloudOsTemplateId = 1, ProviderId = 1, OrganizationId = 1, OwnerId = 9 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Delete(Vm + "1");
                Assert.Empty(_api.Remote("aws-01", "Get-EC2Instance", new { ImageId = "ami-0a1b2c3d4e5f60718", Name = "web-01b" }));
                _api.Get(Vm + "1");
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Delete(Vm + "1");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
                _api.Get(Vm + "?OrganizationId=5");
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }

        [Fact]
        public void Snapshots_are_taken_applied_and_deleted()
        {
            using (_api)
            {
                var snapshot = (string)_api.Put(Vm + "2/snapshots", new { Description = "before" })["SnapshotId"];
                _api.Put(Vm + "2/snapshots", new { Description = "after" });
                Assert.Equal(2, _api.Get(Vm + "2/snapshots").Count());
                Assert.Equal("web-02", (string)_api.Get(Vm + "snapshots/1")["VirtualMachineName"]);
                _api.Put(Vm + "2/snapshots/1", new { });
                Assert.Equal(snapshot, (string)_api.Remote("aws-01", "Get-EC2Instance", new { Identity = Instance(2) }).Single()["SnapshotId"]);
                _api.Put(Vm + "1/snapshots/1", new { });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Delete(Vm + "2/snapshots/1");
                Assert.Equal("after", (string)_api.Get(Vm + "2/snapshots").Single()["Description"]);
                Assert.Empty(_api.Remote("aws-01", "Get-EC2Snapshot", new { Description = "before" }));
                _api.Get(Vm + "snapshots/1");
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void A_machine_is_shut_down_started_and_rebooted_only_from_the_right_state()
        {
            using (_api)
            {
                _api.Put(Vm + "1/start", null);
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Vm + "1/shutdown", null);
                Assert.Equal("stopped", (string)_api.Get(Vm + "1/state")["State"]);
                _api.Put(Vm + "1/reboot", null);
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Vm + "1/start", null);
                _api.Put(Vm + "1/reboot", null);
                Assert.Equal(HttpStatusCode.OK, _api.Status);
                Assert.Equal("running", (string)_api.Get(Vm + "1/state")["State"]);
            }
        }

        [Fact]
        public void A_machine_is_transferred_to_another_user_who_is_told_by_mail()
        {
            using (_api)
            {
                _api.Put(Vm + "1/transfer", new { OwnerUserId = 1 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                var mail = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/mail");
                var before = Directory.Exists(mail) ? Directory.GetFiles(mail).Length : 0;
                _api.Put(Vm + "1/transfer", new { OwnerUserId = 2 });
                Assert.Equal(2, (int)_api.Get(Vm + "1")["OwnerId"]);
                var sent = Directory.GetFiles(mail).Select(File.ReadAllText).Where(m => m.Contains("web-01 transferred")).ToList();
                Assert.Equal(before + 1, Directory.GetFiles(mail).Length);
                Assert.Contains(sent, m => m.Contains("To: customer@panel.local"));
                _api.Put(Vm + "1/transfer", new { OwnerUserId = 2 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Vm + "1/transfer", new { OwnerUserId = 9 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void The_administrator_password_is_opened_with_the_private_key()
        {
            using (_api)
            {
                var made = _api.Put(Vm + "1/fetchpassword", new { AmazonPrivateKeyPair = PrivateKey });
                Assert.Equal("Administrator", (string)made["Login"]);
                Assert.Equal(16, ((string)made["Password"]).Length);
                _api.Remote("aws-01", "Edit-EC2InstanceAttribute", new { Identity = Instance(1), PasswordData = KnownPasswordData });
                Assert.Equal("Known-Pass-1", (string)_api.Put(Vm + "1/fetchpassword", new { AmazonPrivateKeyPair = PrivateKey })["Password"]);
                Assert.Equal("Invalid private key", (string)_api.Put(Vm + "1/fetchpassword", new { AmazonPrivateKeyPair = "not base64!" })["Message"]);
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Vm + "1/fetchpassword", new { AmazonPrivateKeyPair = PublicKey });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Vm + "9/fetchpassword", new { AmazonPrivateKeyPair = PrivateKey });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
            }
        }

        [Fact]
        public void A_customer_operates_no_machine_of_another_organization()
        {
            using (_api)
            {
                _api.Put(Vm + "1/shutdown", null, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Put(Vm + "1/snapshots", new { Description = "before" }, Api.CustomerToken);
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                Assert.Equal("running", (string)_api.Get(Vm + "1/state")["State"]);
                Assert.Empty(_api.Get(Vm + "1/snapshots"));
            }
        }

        [Fact]
        public void A_machine_needs_a_unique_name_and_a_template_that_exists()
        {
            using (_api)
            {
                Add("WEB-01");
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                _api.Post(Vm, new { DisplayName = "web-03", CloudOsTemplateId = 7, ProviderId = 1, OrganizationId = 1, OwnerId = 1 });
                Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
                Assert.Equal(2, (int)_api.Get(Vm + "?OrganizationId=1")["TotalCount"]);
            }
        }

        [Fact]
        public void Amazon_account_settings_are_read_from_aws_and_cached()
        {
            using (_api)
            {
                var input = new { RegistrantId = 1, AmazonAct = "123456789012", AmazonKey = "AKIAPANELSTANDIN0001", AmazonSecret = "Aws-Stand-In-Secret-1", ignoreCache = true };
                Assert.Equal("panel", (string)_api.Post("amazon/details", input)["AccountName"]);
                _api.Remote("aws-01", "Set-EC2AccountAttribute", new { Identity = "123456789012", MaxInstances = 40 });
                Assert.Equal(20, (int)_api.Post("amazon/details", new { input.RegistrantId, input.AmazonAct, input.AmazonKey, input.AmazonSecret })["MaxInstances"]);
                Assert.Equal(40, (int)_api.Post("amazon/details", input)["MaxInstances"]);
                _api.Post("amazon/details", new { input.RegistrantId, input.AmazonAct, input.AmazonKey, AmazonSecret = "wrong" });
                Assert.Equal(HttpStatusCode.Unauthorized, _api.Status);
                _api.Post("amazon/details", new { input.RegistrantId, AmazonAct = "999", input.AmazonKey, input.AmazonSecret, ignoreCache = true });
                Assert.Equal(HttpStatusCode.NotFound, _api.Status);
            }
        }
    }
}
