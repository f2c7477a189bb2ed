using SBUtils;
using SBConstants;
using SBStrUtils;
using SBUtilsCore;

namespace SBAES 
{
using SBTypes;

/// <summary>
/// Keeps AES encryption context for 128-bit cipher.
/// </summary>
public struct TAESContext128
{
    /// <summary>
    /// Encrypt reads 4 * (10 + 1) = 44 round key words.
    /// </summary>
    public uint[] ExpandedKey;
    // vector
    public byte[] Vector;
    // tail
    public byte[] Tail;
    /// <summary>
    /// Number of valid bytes in Tail.
    /// </summary>
    public uint TailLen;
    // bytes left from the previous run
    public int BytesLeft;
}

/// <summary>
/// Keeps AES encryption context for 256-bit cipher.
/// </summary>
public struct TAESContext256
{
    /// <summary>
    /// Encrypt reads 4 * (14 + 1) = 60 round key words.
    /// </summary>
    public uint[] ExpandedKey;
    // vector
    public byte[] Vector;
    // tail
    public byte[] Tail;
    public uint TailLen;
    // bytes left from the previous run
    public int BytesLeft;
}

/// <summary>
/// Keeps AES encryption context for 192-bit cipher.
/// </summary>
public struct TAESContext192
{
    /// <summary>
    /// Encrypt reads 4 * (12 + 1) = 52 round key words.
    /// </summary>
    public uint[] ExpandedKey;
    // vector
    public byte[] Vector;
    // tail
    public byte[] Tail;
    public uint TailLen;
    // bytes left from the previous run
    public int BytesLeft;
}


} // namespace
