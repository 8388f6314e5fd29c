using System;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The organizations' Skype for Business SIP domains.
    /// </summary>
    public class SkypeSipDomainTransaction : ISkypeSipDomainTransaction
    {
        /// <summary>
        /// Takes a SIP domain that exists on the Skype server into the named organization of the
        /// customer, which is made when there is none.
        /// </summary>
        public OrganizationDto ImportSkypeSipDomain(ImportSkypeOrganizationDto input)
        {
            ManagedServers.Run(ManagedServers.Skype, "Get-CsSipDomain", new { Identity = input.SipDomain });
            if (DataStore.Find<OrganizationDto>(o => string.Equals(o.SipDomain, input.SipDomain, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The SIP domain is in the panel already.", ErrorCodes.AlreadyExist);
            }
            var organization = Organizations.Claim(input.OrganizationName, null, input.CustomerId, null, false);
            if (organization.IsSkype)
            {
                throw new SystemLevelException("The organization has a SIP domain already.", ErrorCodes.AlreadyExist);
            }
            organization.IsSkype = true;
            organization.SipDomain = input.SipDomain;
            DataStore.Update(organization);
            return organization;
        }
    }
}
