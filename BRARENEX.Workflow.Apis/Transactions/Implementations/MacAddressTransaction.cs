/*
 * Keeps a pool of MAC addresses in DataStore. It adds normalized addresses only when they are not
 * already present, deletes only addresses not marked in use, fetches by id, and lists addresses
 * filtered, sorted and paged. GetMacAddressDetail is the shared lookup that throws NotFound, and
 * the delete relies on it before it checks IsInUse.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Virtualization;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The pool of MAC addresses for virtual machines.
    /// </summary>
    public class MacAddressTransaction : IMacAddressTransaction
    {
        public ResponseDto AddMacAddress(MacAddressDto input)
        {
            // Normalizes to upper case with colon separators before the duplicate check, so
            // "aa-bb-cc-dd-ee-ff" and "AA:BB:CC:DD:EE:FF" count as the same address. A null
            // MacAddress throws here.
            input.MacAddress = input.MacAddress.ToUpperInvariant().Replace('-', ':');
            if (DataStore.Find<MacAddressDto>(m => m.MacAddress == input.MacAddress) != null)
            {
                throw new SystemLevelException("The MAC address is already in the pool.", ErrorCodes.AlreadyExist);
            }
            var added = DataStore.Insert(input);
            return new ResponseDto { IsSuccess = true, Id = added.Id, Message = "MAC address added." };
        }

        public ResponseDto DeleteMacAddress(int macAddressId)
        {
            // An unknown id throws NotFound before the in-use check; an address in use is kept and
            // PreconditionFailed is thrown.
            if (GetMacAddressDetail(macAddressId).IsInUse)
            {
                throw new SystemLevelException("The MAC address is in use.", ErrorCodes.PreconditionFailed);
            }
            DataStore.Delete<MacAddressDto>(macAddressId);
            return new ResponseDto { IsSuccess = true, Id = macAddressId, Message = "MAC address deleted." };
        }

        public MacAddressDto GetMacAddressDetail(int macAddressId)
        {
            var macAddress = DataStore.Find<MacAddressDto>(macAddressId);
            if (macAddress == null)
            {
                throw new SystemLevelException("MAC address not found.", ErrorCodes.NotFound);
            }
            return macAddress;
        }

        public List<MacAddressDto> GetAllMacAddresses(MacAddressSearchDto searchDto)
        {
            // A null IsInUse filter keeps both used and free addresses. Results are ordered by
            // address before paging, so for unchanged data each page holds the same addresses on
            // every call.
            return DataStore.Where<MacAddressDto>(m => m.MacAddress.Matches(searchDto.SearchKeyword)
                                                      && (searchDto.IsInUse == null || m.IsInUse == searchDto.IsInUse))
                .OrderBy(m => m.MacAddress).ToList().Page(searchDto.PageNo, searchDto.PageSize);
        }
    }
}
