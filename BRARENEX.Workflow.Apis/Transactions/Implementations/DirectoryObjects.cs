/*
 * Keeps directory objects (users, groups, contacts and organizational units) the same in the data
 * store and on the Active Directory server, with commands sent through ManagedServers.Run. Add,
 * Update and Delete check against the store first. They then Push a "New", "Set" or "Remove"
 * command built from the object's fields, and write the store only after that, so a command that
 * throws stops the store write. Identity gives the name every command uses, and RootPath anchors
 * it under the organization. Sync works the other way: it reads each kind back with Get- commands,
 * matches the results to stored objects by Identity, and only then resolves parent, manager and
 * member identities to store ids. Read and Text turn the directory's property bags into DTO
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Organization;
using Newtonsoft.Json;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Directory objects in the store and on the Active Directory server: each change to one is
    /// made in both.
    /// </summary>
    internal static class DirectoryObjects
    {
        /// <summary>
        /// Maps each object type to a cmdlet noun. Push joins it with a verb, as in "New-ADUser" or
        /// "Set-ADGroup", and Sync enumerates this map to issue one Get- command per kind. A type
        /// missing here makes Push throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            { ActiveDirectoryObjectDto.User, "ADUser" },
            { ActiveDirectoryObjectDto.Group, "ADGroup" },
            { ActiveDirectoryObjectDto.Contact, "ADObject" },
            { ActiveDirectoryObjectDto.OrganizationalUnit, "ADOrganizationalUnit" }
        };

        /// <summary>
        /// For an organization whose SystemName is "Org1" this gives "OU=Org1". It is the parent
        /// path of objects that have no parent unit, and the tail of unit and contact identities.
        /// </summary>
        public static string RootPath(OrganizationDto organization)
        {
            return "OU=" + organization.SystemName;
        }

        /// <summary>
        /// Users and groups are known by their account names; units and contacts by their names
        /// within the organization.
        /// </summary>
        public static string Identity(ActiveDirectoryObjectDto item, OrganizationDto organization)
        {
            // Examples for organization "Org1": unit "Sales" gives "OU=Sales,OU=Org1", contact
            // "Ann" gives "CN=Ann,OU=Org1", and user or group "jdoe" stays "jdoe". ParentOuId
            // plays no part here, so the identity is always built on the root path.
            switch (item.ObjectType)
            {
                case ActiveDirectoryObjectDto.OrganizationalUnit:
                    return "OU=" + item.SystemName + "," + RootPath(organization);
                case ActiveDirectoryObjectDto.Contact:
                    return "CN=" + item.SystemName + "," + RootPath(organization);
                default:
                    return item.SystemName;
            }
        }

        /// <summary>
        /// The object of the organization (any organization when organizationId is 0), of the
        /// type when one is given.
        /// </summary>
        public static ActiveDirectoryObjectDto Find(int objectId, int organizationId, string objectType)
        {
            var item = DataStore.Find<ActiveDirectoryObjectDto>(objectId);
            // An organizationId of 0 skips the organization test, and a null or empty objectType
            // skips the type test, which ignores case. A missing object and an object from the
            // wrong organization or of the wrong type all raise the same NotFound.
            if (item == null || (organizationId != 0 && item.OrganizationId != organizationId)
                || (!string.IsNullOrEmpty(objectType) && !string.Equals(item.ObjectType, objectType, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SystemLevelException("Directory object not found.", ErrorCodes.NotFound);
            }
            return item;
        }

        public static List<ActiveDirectoryObjectDto> FindAll(IEnumerable<int> objectIds, int organizationId, string objectType)
        {
            // Duplicate ids collapse first, so each object appears once. An empty input gives an
            // empty list. One id that fails Find throws, and no partial list is returned.
            return objectIds.Distinct().Select(id => Find(id, organizationId, objectType)).ToList();
        }

        public static List<ActiveDirectoryObjectDto> Search(int organizationId, string objectType, string keyword)
        {
            // Unlike Find, the type test here is an exact, case-sensitive equality and is always
            // applied. A keyword hit on the system name, display name or email is enough.
            return DataStore.Where<ActiveDirectoryObjectDto>(o => (organizationId == 0 || o.OrganizationId == organizationId)
                                                                 && o.ObjectType == objectType
                                                                 && (o.SystemName.Matches(keyword) || o.DisplayName.Matches(keyword) || o.Email.Matches(keyword)));
        }

        /// <summary>
        /// Makes the new object in the directory and the store. Account names are unique in the
        /// whole directory, other names within their organization.
        /// </summary>
        public static ActiveDirectoryObjectDto Add(ActiveDirectoryObjectDto input, string objectType)
        {
            // A blank name is rejected before the directory or the store is touched.
            if (string.IsNullOrWhiteSpace(input.SystemName))
            {
                throw new SystemLevelException("The name is required.", ErrorCodes.InvalidData);
            }
            // The caller's objectType replaces whatever the input carried, so Identity, the Kinds
            // lookup and the enabled rule below all use it.
            input.ObjectType = objectType;
            var organization = Organizations.FindWithDirectory(input.OrganizationId, null);
            var identity = Identity(input, organization);
            // Computes the identity of every stored object, looking up each object's own
            // organization, and compares ignoring case. Users and groups have bare names as
            // identities, so "jdoe" clashes across organizations and between a user and a group.
            // Units and contacts carry the root path and an OU= or CN= prefix, so they clash only
            // within one organization and kind.
            if (DataStore.All<ActiveDirectoryObjectDto>().Any(o => string.Equals(Identity(o, Organizations.Find(o.OrganizationId, null)), identity, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SystemLevelException("The name is taken.", ErrorCodes.AlreadyExist);
            }
            if (input.ParentOuId != 0)
            {
                // Only a check: a parent must be an organizational unit of the same organization,
                // or Find throws. The result is not used.
                Find(input.ParentOuId, organization.Id, ActiveDirectoryObjectDto.OrganizationalUnit);
            }
            CheckUserPrincipalName(input.UserPrincipalName, organization);
            // Example: FirstName "Ann" and LastName "" give "Ann". With both empty the trimmed
            // text is empty, so the display name falls back to SystemName.
            var fullName = (input.FirstName + " " + input.LastName).Trim();
            input.DisplayName = !string.IsNullOrEmpty(input.DisplayName) ? input.DisplayName : fullName.Length > 0 ? fullName : input.SystemName;
            // Only users start enabled; groups, contacts and units are stored disabled whatever
            // the input said.
            input.IsEnabled = objectType == ActiveDirectoryObjectDto.User;
            // A new object starts with no members and no manager, whatever the input carried, so
            // the New command sends an empty Members list and a null ManagedBy.
            input.MemberIds = new List<int>();
            input.ManagedById = null;
            // The directory object is made before the store insert, while Id is still 0. If the
            // command throws, nothing is inserted.
            Push(input, "New");
            // Set-ADAccountPassword acts on an existing account, so the password is sent only
            // after New has created it.
            if (!string.IsNullOrEmpty(input.Password))
            {
                SetPassword(input, input.Password);
            }
            // Cleared before the insert so the plain password never reaches the store.
            input.Password = null;
            return DataStore.Insert(input);
        }

        public static void Update(ActiveDirectoryObjectDto item)
        {
            // Push sends every field, members and manager included, so the directory receives the
            // whole object and not only what changed. The store is written only after the command
            // returns.
            Push(item, "Set");
            DataStore.Update(item);
        }

        public static void SetPassword(ActiveDirectoryObjectDto user, string password)
        {
            // Complexity is checked before anything is sent. The identity uses the user's own
            // organization.
            CheckPassword(password);
            ManagedServers.Run(ManagedServers.ActiveDirectory, "Set-ADAccountPassword", new
            {
                Identity = Identity(user, Organizations.Find(user.OrganizationId, null)),
                NewPassword = password
            });
        }

        /// <summary>
        /// The password must meet the saved password complexity.
        /// </summary>
        public static void CheckPassword(string password)
        {
            // Each rule is a text value under a key in this configuration section. A missing key
            // leaves that rule off, and a missing MinLength falls back to 8.
            var rules = ConfigurationItems.Values(ConfigurationSectionsEnum.PasswordComplexity);
            // Each Require* key pairs with a character test. "Special" means any character that is
            // neither a letter nor a digit, so a space counts.
            var kinds = new Dictionary<string, Func<char, bool>>
            {
                { "RequireUppercase", char.IsUpper }, { "RequireLowercase", char.IsLower }, { "RequireDigit", char.IsDigit }, { "RequireSpecialCharacter", c => !char.IsLetterOrDigit(c) }
            };
            string text;
            int length;
            bool required;
            // MinLength "12" gives 12. A value of "abc" or no value gives 8, because the ternary
            // replaces the 0 that a failed TryParse leaves.
            length = rules.TryGetValue("MinLength", out text) && int.TryParse(text, out length) ? length : 8;
            // A null password is treated as empty, so it fails the length rule instead of
            // throwing.
            password = password ?? "";
            // A rule counts only when its value parses as true ("True" or "true") and no character
            // passes its test. The keys of such rules are collected for the message.
            var missing = kinds.Where(k => rules.TryGetValue(k.Key, out text) && bool.TryParse(text, out required) && required && !password.Any(k.Value)).Select(k => k.Key).ToList();
            if (password.Length < length || missing.Count > 0)
            {
                // Example: a 6-character password with no digit and RequireDigit "true" gives "The
                // password must have 8 characters or more and meet RequireDigit." The length is
                // always stated, even when only a kind rule failed.
                throw new SystemLevelException("The password must have " + length + " characters or more" + (missing.Count == 0 ? "" : " and meet " + string.Join(", ", missing)) + ".", ErrorCodes.InvalidData);
            }
        }

        /// <summary>
        /// Deletes the objects from the directory and the store, and from the groups that name
        /// them. A unit that still holds objects is not deleted.
        /// </summary>
        public static void Delete(List<ActiveDirectoryObjectDto> items)
        {
            var ids = items.Select(i => i.Id).ToList();
            // The whole batch is refused, before anything is removed, if an object outside the
            // batch has a parent in it. A unit deleted together with all its children passes this
            // check.
            if (DataStore.Where<ActiveDirectoryObjectDto>(o => ids.Contains(o.ParentOuId) && !ids.Contains(o.Id)).Any())
            {
                throw new SystemLevelException("The organizational unit is not empty.", ErrorCodes.PreconditionFailed);
            }
            // Objects are removed one at a time, directory first and store second. If one throws,
            // the objects before it stay deleted.
            foreach (var item in items)
            {
                Push(item, "Remove");
                DataStore.Delete<ActiveDirectoryObjectDto>(item.Id);
            }
            // Runs after the deletions and finds the groups that still name a deleted id as member
            // or manager. The "?? 0" lets a null manager take part in the test as 0.
            foreach (var group in DataStore.Where<ActiveDirectoryObjectDto>(o => o.ObjectType == ActiveDirectoryObjectDto.Group
                                                                                && (o.MemberIds.Any(ids.Contains) || ids.Contains(o.ManagedById ?? 0))))
            {
                // Update pushes a Set command, so the directory group loses these members and
                // manager too.
                group.MemberIds.RemoveAll(ids.Contains);
                group.ManagedById = ids.Contains(group.ManagedById ?? 0) ? null : group.ManagedById;
                Update(group);
            }
        }

        public static void CheckUserPrincipalName(string userPrincipalName, OrganizationDto organization)
        {
            // A null or empty UPN is allowed and not checked.
            if (string.IsNullOrEmpty(userPrincipalName))
            {
                return;
            }
            var suffix = userPrincipalName.Substring(userPrincipalName.IndexOf('@') + 1);
            // An '@' at position 0, as in "@example.com", or no '@' at all is refused. Otherwise
            // the suffix must be stored for this organization, compared ignoring case.
            if (userPrincipalName.IndexOf('@') < 1
                || DataStore.Find<OrganizationSuffixDto>(s => s.OrganizationId == organization.Id && string.Equals(s.Suffix, suffix, StringComparison.OrdinalIgnoreCase)) == null)
            {
                throw new SystemLevelException("The UPN suffix is not one of the organization's.", ErrorCodes.InvalidData);
            }
        }

        public static UserGeneralProfileDto ToProfile(ActiveDirectoryObjectDto item)
        {
            // The JSON round trip copies every property whose name the two types share. ObjectId
            // is set on its own because the object's Id reaches the profile only through this
            // line.
            var profile = JsonConvert.DeserializeObject<UserGeneralProfileDto>(JsonConvert.SerializeObject(item));
            profile.ObjectId = item.Id;
            return profile;
        }

        public static void ApplyProfile(ActiveDirectoryObjectDto item, UserGeneralProfileDto profile)
        {
            var id = item.Id;
            // PopulateObject overwrites every property named in the profile's JSON, nulls
            // included, and may overwrite Id too. Id is saved beforehand and put back. Nothing is
            // stored here; the caller must save the object.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(profile), item);
            item.Id = id;
        }

        /// <summary>
        /// Sends the object, with all it holds, to the directory as the verb's command.
        /// </summary>
        private static void Push(ActiveDirectoryObjectDto item, string verb)
        {
            var organization = Organizations.Find(item.OrganizationId, null);
            // Parent and manager are read from the store to send their identities. An id of 0 or
            // null means none, and an id with no stored record is treated as none: the path falls
            // back to the root path and the manager to null.
            var parent = item.ParentOuId == 0 ? null : DataStore.Find<ActiveDirectoryObjectDto>(item.ParentOuId);
            var managedBy = item.ManagedById == null ? null : DataStore.Find<ActiveDirectoryObjectDto>(item.ManagedById.Value);
            // The command name is the verb plus the kind noun, for example
            // "Remove-ADOrganizationalUnit". The full field set is sent for every verb. Member ids
            // become identities: a null list counts as empty, and ids with no stored record are
            // dropped.
            ManagedServers.Run(ManagedServers.ActiveDirectory, verb + "-" + Kinds[item.ObjectType], new
            {
                Identity = Identity(item, organization),
                Organization = organization.SystemName,
                Path = parent == null ? RootPath(organization) : Identity(parent, organization),
                Type = item.ObjectType,
                Name = item.SystemName,
                item.DisplayName,
                GivenName = item.FirstName,
                Surname = item.LastName,
                EmailAddress = item.Email,
                item.UserPrincipalName,
                item.Description,
                item.Department,
                item.Title,
                item.Company,
                item.Office,
                OfficePhone = item.Phone,
                item.City,
                item.Country,
                Enabled = item.IsEnabled,
                item.PasswordNeverExpires,
                ChangePasswordAtLogon = item.MustChangePassword,
                item.UserType,
                ManagedBy = managedBy == null ? null : Identity(managedBy, organization),
                Members = (item.MemberIds ?? new List<int>()).Select(id => DataStore.Find<ActiveDirectoryObjectDto>(id)).Where(m => m != null).Select(m => Identity(m, organization)).ToList()
            });
        }

        /// <summary>
        /// Brings the store's objects of the organization in line with the directory: what the
        /// directory holds is added or updated, what it no longer holds is removed.
        /// </summary>
        public static SyncResultDto Sync(OrganizationDto organization)
        {
            var result = new SyncResultDto();
            // Only this organization's stored objects take part in matching and in removal.
            var stored = DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organization.Id);
            // Each object is snapshotted as JSON before Read changes it, so the second pass can
            // tell whether it really changed.
            var before = stored.ToDictionary(o => o.Id, o => JsonConvert.SerializeObject(o));
            // Keeps each object with the property bag it came from, because Path, ManagedBy and
            // Members can be resolved only once every object has an id.
            var live = new List<Tuple<ActiveDirectoryObjectDto, Dictionary<string, object>>>();
            foreach (var kind in Kinds)
            {
                // One Get command per kind, filtered by the organization's name and the type. Each
                // result is a property bag.
                foreach (var found in ManagedServers.Run(ManagedServers.ActiveDirectory, "Get-" + kind.Value,
                    new { Organization = organization.SystemName, Type = kind.Key }))
                {
                    // A directory result is matched when a stored object's Identity equals its
                    // "Identity" text exactly, case-sensitive. With no match, a new object of this
                    // organization and kind is created.
                    var item = stored.FirstOrDefault(o => Identity(o, organization) == Text(found, "Identity"))
                               ?? new ActiveDirectoryObjectDto { OrganizationId = organization.Id, ObjectType = kind.Key };
                    Read(found, item);
                    // New objects are inserted at once so they have an id before the second pass
                    // resolves references to them. Their members are left empty for that pass to
                    // fill, and Added is counted here.
                    if (item.Id == 0)
                    {
                        item.MemberIds = new List<int>();
                        DataStore.Insert(item);
                        result.Added++;
                    }
                    live.Add(Tuple.Create(item, found));
                }
            }
            // Maps each identity to its store id. Two live objects with the same identity make
            // ToDictionary throw, and objects inserted earlier in the sync stay in the store.
            var byIdentity = live.ToDictionary(l => Identity(l.Item1, organization), l => l.Item1.Id);
            foreach (var pair in live)
            {
                var item = pair.Item1;
                int parentId;
                // A missing Path, or a path that is no object's identity such as the root path
                // "OU=Org1", leaves parentId at 0, which means no parent.
                byIdentity.TryGetValue(Text(pair.Item2, "Path") ?? "", out parentId);
                item.ParentOuId = parentId;
                int managedById;
                item.ManagedById = byIdentity.TryGetValue(Text(pair.Item2, "ManagedBy") ?? "", out managedById) ? managedById : (int?)null;
                object members;
                // The JSON round trip turns whatever collection the bag holds into a string list.
                // Identities of objects outside this sync are dropped.
                item.MemberIds = pair.Item2.TryGetValue("Members", out members) && members != null
                    ? JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(members)).Where(byIdentity.ContainsKey).Select(m => byIdentity[m]).ToList()
                    : new List<int>();
                string old;
                // New objects have no snapshot and are always written, to store their references,
                // but Updated skips them. Example: a stored user whose Title alone changed
                // serializes differently, so it is written and counted. An unchanged object is not
                // written.
                if (!before.TryGetValue(item.Id, out old) || JsonConvert.SerializeObject(item) != old)
                {
                    DataStore.Update(item);
                    result.Updated += old == null ? 0 : 1;
                }
            }
            // Stored objects that no directory result matched are removed from the store only; no
            // directory command is sent for them.
            foreach (var gone in stored.Where(o => live.All(l => l.Item1.Id != o.Id)))
            {
                DataStore.Delete<ActiveDirectoryObjectDto>(gone.Id);
                result.Removed++;
            }
            return result;
        }

        /// <summary>
        /// Takes the values the directory holds for an object into the store's object.
        /// A user renamed by its account name keeps that name.
        /// </summary>
        public static void Read(Dictionary<string, object> found, ActiveDirectoryObjectDto item)
        {
            // Example: SamAccountName "jdoe" with Name "John Doe" gives "jdoe". A unit that
            // reports only Name "Sales" gives "Sales".
            item.SystemName = Text(found, "SamAccountName") ?? Text(found, "Name");
            // Every field is overwritten. A key the directory did not return sets the field to
            // null, so stored values for it are cleared.
            item.DisplayName = Text(found, "DisplayName");
            item.FirstName = Text(found, "GivenName");
            item.LastName = Text(found, "Surname");
            item.Email = Text(found, "EmailAddress");
            item.UserPrincipalName = Text(found, "UserPrincipalName");
            item.Description = Text(found, "Description");
            item.Department = Text(found, "Department");
            item.Title = Text(found, "Title");
            item.Company = Text(found, "Company");
            item.Office = Text(found, "Office");
            item.Phone = Text(found, "OfficePhone");
            item.City = Text(found, "City");
            item.Country = Text(found, "Country");
            // True only for the exact text "True", which is what a .NET bool gives from ToString.
            // A missing key or any other text gives false.
            item.IsEnabled = Text(found, "Enabled") == "True";
            item.PasswordNeverExpires = Text(found, "PasswordNeverExpires") == "True";
            item.MustChangePassword = Text(found, "ChangePasswordAtLogon") == "True";
            // With no UserType in the bag, the name of ApiUserType.Customer is used.
            item.UserType = Text(found, "UserType") ?? BRARENEX.Common.Models.API.ApiUserType.Customer.ToString();
        }

        private static string Text(Dictionary<string, object> found, string key)
        {
            object value;
            // A missing key and a null value both give null, which lets callers fall back with
            // "??". Other values are turned into text with ToString.
            return found.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }
}
