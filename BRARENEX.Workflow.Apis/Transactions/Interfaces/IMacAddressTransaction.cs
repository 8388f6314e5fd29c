/*
 * Declares MAC address operations. Add and delete answer with a ResponseDto, while details and a
 * filtered listing return MacAddressDto values.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Virtualization;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IMacAddressTransaction
    {
        ResponseDto AddMacAddress(MacAddressDto input);
        ResponseDto DeleteMacAddress(int macAddressId);
        MacAddressDto GetMacAddressDetail(int macAddressId);
        List<MacAddressDto> GetAllMacAddresses(MacAddressSearchDto searchDto);
    }
}
