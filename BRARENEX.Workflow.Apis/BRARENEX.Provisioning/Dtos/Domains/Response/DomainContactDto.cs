namespace BRARENEX.Provisioning.Dtos.Domains.Response
{
    /// <summary>
    /// A contact handle as the registry keeps it.
    /// </summary>
    public class DomainContactDto : ZARegistry.Dtos.DomainContactDto
    {
    }
}
