// Stand-in for EppLib, the EPP client library of the domain registries, which no package registry
// serves. Only the members the callers use are here.
namespace EppLib
{
    /// <summary>
    /// A session with a domain registry.
    /// </summary>
    public class Service
    {
    }
}
