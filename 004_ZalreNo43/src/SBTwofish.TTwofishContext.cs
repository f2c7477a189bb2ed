using SBUtils;
using SBConstants;
using SBStrUtils;
using SBUtilsCore;

namespace SBTwofish 
{
using SBTypes;

/// <summary>
/// The type declaration for the Twofish context suitable for repetitive encryption.
/// </summary>
public struct TTwofishContext
{
    public TTwofishExpandedKey ExpandedKey;
    /// <summary>
    /// Copying this struct shares the IV array, so both copies see changes.
    /// </summary>
    public byte[] IV;
    // bytes left from the previous run
    public int BytesLeft;
}

} // namespace
