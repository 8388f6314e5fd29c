namespace ZARegistry.Dtos
{
    // The requests and answers of IZARegistryClient. Their data comes with domain registration.

    public class RegisterDomainDto
    {
    }

    public class DomainInfoDto
    {
    }

    public class DomainContactsDto
    {
    }

    public class DomainLockDto
    {
    }

    public class DomainRenewDto
    {
    }

    public class DomainNameServersDto
    {
    }

    public class DomainTransferResultDto
    {
    }

    public class AuthInfoDto
    {
    }

    public class DomainContactDto
    {
    }
}
