using System.Collections.Generic;

namespace BRARENEX.Provisioning.Endpoints.Contracts
{
    /// <summary>
    /// A resource of a provisioning service (such as a registrant's contact) and its contacts by role.
    /// </summary>
    public class ResourcePolicies
    {
        public string Service { get; set; }
        public string Key { get; set; }
        public List<Contacts> Contacts { get; set; }
        public Dictionary<string, object> Resource { get; } = new Dictionary<string, object>();
    }

    public class Contacts
    {
        public string Type { get; set; }
        public string Handle { get; set; }
    }

    /// <summary>
    /// A group of resource policies.
    /// </summary>
    public class ResourceGroup
    {
        public List<ResourcePolicies> Groups { get; set; }

        public List<ResourcePolicies> ResourcePolicies
        {
            get { return Groups; }
        }
    }
}
