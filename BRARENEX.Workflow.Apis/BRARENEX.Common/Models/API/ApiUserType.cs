namespace BRARENEX.Common.Models.API
{
    /// <summary>
    /// Who a directory object was made for.
    /// </summary>
    public enum ApiUserType
    {
        Customer
    }
}
