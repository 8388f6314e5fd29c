/*
 * Serves registrant, TLD and TLD-price operations straight from DataStore records. Registrant and
 * Tld are the shared lookups that turn a missing record into a NotFound SystemLevelException, and
 * DomainRegistrationTransaction relies on them as well. The two list methods filter in memory, and
 * Page then sorts, counts and slices the result. Writes change one record at a time, except the
 * owner migration, which also rewrites every domain of the registrant.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.DomainRegistrants;
using BRARENEX.Workflow.Apis.Models.DomainRegistration;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Data.Models;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The registrants (the owners' accounts at the registries), their TLDs and the TLD prices, over the store.
    /// </summary>
    public class DomainRegistrantsTransaction : IDomainRegistrantsTransaction, IDomainTLDsTransaction, IDomainTLDPricesTransaction
    {
        public int GetOwnerId(int registrantId, bool required = false)
        {
            var registrant = DataStore.Find<DomainRegistrantDto>(registrantId);
            // A missing registrant gives 0, unless required is set. In that case Registrant runs
            // the lookup again and throws NotFound.
            return registrant != null ? registrant.OwnerId : required ? Registrant(registrantId).OwnerId : 0;
        }

        public void SetAddVerificationStatus(int registrantId)
        {
            var registrant = Registrant(registrantId);
            registrant.IsAddVerificationPending = true;
            DataStore.Update(registrant);
        }

        public DomainRegistrantDto GetRegistrant(int registrantId)
        {
            return Registrant(registrantId);
        }

        /// <summary>
        /// The registrant and its registered domains go to the new owner.
        /// </summary>
        public bool MigrateDomainRegistrationResources(int registrantId, string registrantName, int newOwnerId, int apiUserId)
        {
            // The new owner must exist as a user, and this is checked before anything changes.
            if (DataStore.Find<UserDto>(newOwnerId) == null)
            {
                throw new SystemLevelException("The new owner is no user.", ErrorCodes.NotFound);
            }
            var registrant = Registrant(registrantId);
            // The registrant is saved first, then each of its domains gets the new owner. The
            // method answers true whenever it returns; failures surface only as exceptions.
            registrant.OwnerId = newOwnerId;
            DataStore.Update(registrant);
            foreach (var domain in DataStore.Where<RegisteredDomainDto>(d => d.RegistrantId == registrantId))
            {
                domain.OwnerId = newOwnerId;
                DataStore.Update(domain);
            }
            return true;
        }

        public void UpdateStatus(int registrantId, DomainRegistrantStatus status)
        {
            var registrant = Registrant(registrantId);
            registrant.Status = status;
            DataStore.Update(registrant);
        }

        /// <summary>
        /// The TLDs of the registrant (0: of every registrant the user owns, or of all for an administrator).
        /// </summary>
        public ProcessResult<JsonResultDto<DomainTLDDto>> GetAllDomainTLDs(int userId, int? ownerId, int registrantId, string query, int skip, int take, string orderBy, string orderDirection)
        {
            var user = DataStore.Find<UserDto>(userId);
            // Administrators get the ids of every registrant, and other users the ids of the
            // registrants they own. This list is used only when registrantId is 0.
            var owned = DataStore.Where<DomainRegistrantDto>(r => user.IsAdmin || r.OwnerId == userId).Select(r => r.Id).ToList();
            return Page(DataStore.Where<DomainTLDDto>(t => (registrantId == 0 ? owned.Contains(t.RegistrantId) : t.RegistrantId == registrantId)
                                                          && Like(t.TLDName, query)), skip, take, orderBy, orderDirection);
        }

        public int? CreateTLD(string tldName, int registrantId, int userId)
        {
            // Registrant makes a missing registrant throw before the insert. The new record's id
            // is returned.
            return DataStore.Insert(new DomainTLDDto { RegistrantId = Registrant(registrantId).Id, TLDName = tldName }).Id;
        }

        public int? UpdateTLD(int registrantId, int tldId, string tldName, int userId)
        {
            // Tld throws NotFound unless the TLD belongs to this registrant.
            var tld = Tld(registrantId, tldId);
            tld.TLDName = tldName;
            DataStore.Update(tld);
            return tld.Id;
        }

        public ProcessResult<DomainTLDDto> GetTLDDetails(int tldId)
        {
            // A missing TLD gives a result that wraps null, not an exception.
            return new ProcessResult<DomainTLDDto>(DataStore.Find<DomainTLDDto>(tldId));
        }

        public int? DeleteTLD(int tldId)
        {
            // The id is returned whether or not a record was deleted.
            DataStore.Delete<DomainTLDDto>(tldId);
            return tldId;
        }

        /// <summary>
        /// The prices of the TLDs, or of the registrant's TLDs.
        /// </summary>
        public ProcessResult<JsonResultDto<DomainTLDPriceDto>> GetTLDPrices(int userId, int? ownerId, int registrantId, string query, int skip, int take, string orderBy, string orderDirection)
        {
            // Prices are linked to TLDs by name, not by id. With registrantId 0 this list is not
            // used, because the filter below lets every price through.
            var names = DataStore.Where<DomainTLDDto>(t => t.RegistrantId == registrantId).Select(t => t.TLDName).ToList();
            return Page(DataStore.Where<DomainTLDPriceDto>(p => (registrantId == 0 || names.Contains(p.TLDName)) && Like(p.TLDName, query)),
                skip, take, orderBy, orderDirection);
        }

        internal static DomainRegistrantDto Registrant(int registrantId)
        {
            var registrant = DataStore.Find<DomainRegistrantDto>(registrantId);
            if (registrant == null)
            {
                throw new SystemLevelException("Registrant not found.", ErrorCodes.NotFound);
            }
            return registrant;
        }

        internal static DomainTLDDto Tld(int registrantId, int tldId)
        {
            // The id alone is not enough: the TLD must also carry this registrant's id, or the
            // lookup raises NotFound.
            var tld = DataStore.Find<DomainTLDDto>(t => t.Id == tldId && t.RegistrantId == registrantId);
            if (tld == null)
            {
                throw new SystemLevelException("TLD " + tldId + " of registrant " + registrantId + " not found.", ErrorCodes.NotFound);
            }
            return tld;
        }

        /// <summary>
        /// Whether the text matches the SQL LIKE pattern, whose % stand for any text.
        /// </summary>
        private static bool Like(string text, string pattern)
        {
            // Each part between the % signs is tested on its own with Matches. Example: "co%za"
            // requires both "co" and "za", in any order or position.
            return pattern.Split('%').All(part => text.Matches(part));
        }

        private static ProcessResult<JsonResultDto<T>> Page<T>(IEnumerable<T> records, int skip, int take, string orderBy, string orderDirection)
        {
            // A take below 1 means all records, and TotalCount is taken before slicing. Example:
            // 25 records with skip 20 and take 10 give 5 items and a total of 25.
            var sorted = records.SortBy(orderBy, orderDirection).ToList();
            return new ProcessResult<JsonResultDto<T>>(new JsonResultDto<T>
            {
                TotalCount = sorted.Count,
                Items = sorted.Skip(skip).Take(take < 1 ? sorted.Count : take).ToList()
            });
        }
    }
}
