/*
 * xUnit tests of the SIP domains of a Skype organization: adding, listing, reading and deleting
 * them, and the checks on a new domain. xUnit creates the class for each test, so the constructor
 * gives every test a fresh Api and the contoso organization from SkypeUserTests.Organization,
 * which already owns contoso.com; Dispose releases the Api after the test.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace BRARENEX.Tests
{
    public class SkypeSipDomainTests : IDisposable
    {
        private readonly Api _api = new Api();
        private readonly int _organizationId;

        public SkypeSipDomainTests()
        {
            _organizationId = SkypeUserTests.Organization(_api);
        }

        public void Dispose()
        {
            _api.Dispose();
        }

        [Fact]
        public void Sip_domains_are_added_listed_read_and_deleted()
        {
            var id = (int)_api.Post("skype/sip-domains", new { OrganizationId = _organizationId, SIPDomainName = "contoso.net" })["Id"];
            // The domain is made on the server and tied to the organization contoso.
            Assert.Equal("contoso", (string)_api.Remote("skype-01", "Get-CsSipDomain", new { Identity = "contoso.net" })[0]["Organization"]);
            Assert.Equal(id, (int)_api.Get("skype/sip-domains?OrganizationId=" + _organizationId)["Items"].Single()["Id"]);
            Assert.Equal("contoso.net", (string)_api.Get("skype/sip-domains/" + id)["SIPDomainName"]);
            // A Skype user with an address on the new domain is accepted, so the domain is usable;
            // the post runs inside Hosted.
            SkypeUserTests.Hosted(() => _api.Post("skype/users", new
            {
                OrganizationId = _organizationId,
                UserId = (int)_api.Post("active-directory/users", new { OrganizationId = _organizationId, SystemName = "alice", Password = "Secret123!" })["Id"],
                SipAddress = "alice@contoso.net"
            }));
            Assert.Equal(HttpStatusCode.OK, _api.Status);
            _api.Delete("skype/sip-domains/" + id);
            _api.Get("skype/sip-domains/" + id);
            Assert.Equal(HttpStatusCode.NotFound, _api.Status);
        }

        [Fact]
        public void A_sip_domain_is_free_and_within_the_owners_quota()
        {
            // contoso.com already belongs to the organization, so posting it again gives Conflict.
            _api.Post("skype/sip-domains", new { OrganizationId = _organizationId, SIPDomainName = "contoso.com" });
            Assert.Equal(HttpStatusCode.Conflict, _api.Status);
            _api.Post("skype/sip-domains", new { OrganizationId = _organizationId, SIPDomainName = "contoso.net" });
            _api.Post("skype/sip-domains", new { OrganizationId = _organizationId, SIPDomainName = "contoso.org" });
            // With contoso.com, contoso.net and contoso.org the organization holds 3 domains, so a
            // fourth gives PreconditionFailed and a message naming the limit of 3.
            Assert.Contains("3 SIP domains", (string)_api.Post("skype/sip-domains", new { OrganizationId = _organizationId, SIPDomainName = "contoso.biz" })["Message"]);
            Assert.Equal(HttpStatusCode.PreconditionFailed, _api.Status);
            // A name with spaces gives BadRequest.
            _api.Post("skype/sip-domains", new { OrganizationId = _organizationId, SIPDomainName = "not a domain" });
            Assert.Equal(HttpStatusCode.BadRequest, _api.Status);
        }
    }
}
