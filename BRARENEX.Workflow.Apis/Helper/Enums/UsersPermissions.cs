namespace BRARENEX.Workflow.Apis.Helper.Enums
{
    /// <summary>
    /// The permissions a panel user can hold; users hold them by their StringValue names.
    /// </summary>
    public enum UsersPermissions
    {
        [StringValue("DOMAIN_ACCESS")]
        DomainAccess,
        [StringValue("DOMAIN_ADD")]
        DomainAdd,
        [StringValue("DOMAIN_DELETE")]
        DomainDelete,
        [StringValue("EXCHANGE_DISTRIBUTION_LISTS_MANAGE")]
        ManageExchangeDistributionLists,
        [StringValue("EXCHANGE_ORGANIZATION_DISTRIBUTION_LISTS_MANAGE")]
        ManageOrganizationExchangeDistributionLists
    }
}
