/*
 * Reads and writes RC2 cipher parameters, encoded as a SEQUENCE that holds an optional INTEGER
 * version and an OCTET STRING IV. ParseASN1Params and WriteASN1Params map between key bits and
 * version numbers the same way: 40 to 160, 64 to 120 and 128 to 58. A key size of 32 is shown by
 * leaving the INTEGER out, and other sizes are written as themselves, which the parser accepts
 * back only from 256 up. Both methods build a tag tree and free it in a finally block, so every
 * early return still releases it.
 */
using System;
using System.Runtime.InteropServices;
using SBASN1Tree;
using SBStrUtils;
using SBUtils;

namespace SBRC2
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
        public const int TRC2BufferSize = 8;
        public const int TRC2ExpandedKeyLength = 64;
        public const int TRC2ExpandedKeySize = 128;

        public static bool ParseASN1Params(byte[] Params, ref byte[] IV, ref int KeyBits)
        {
            unchecked
            {
                bool __Result = false;
                SBASN1Tree.TElASN1ConstrainedTag Tag;
                SBASN1Tree.TElASN1ConstrainedTag Tag2;
                int i; int VersionId;
                Tag = new SBASN1Tree.TElASN1ConstrainedTag();
                try
                {
                    if (!Tag.LoadFromBuffer(Params, 0, SBMath.__Global.Length(Params)))
                        return false;
                    // The input must hold exactly one top-level element, and that element must be
                    // a SEQUENCE (0x30).
                    if ((Tag.Count != 1) || !Tag.GetField(0).CheckType(0x30, true))
                        return false;
                    Tag2 = (SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(0);
                    // i points at the field expected to hold the IV: 0 when the version is absent,
                    // 1 after it.
                    i = 0;
                    if (Tag2.Count < 1)
                        return false;
                    if (Tag2.GetField(0).CheckType(0x02, false))
                    {
                        VersionId = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)Tag2.GetField(0));
                        // For example, version 120 sets KeyBits to 64, while a version such as
                        // 100, which is below 256 and not in the table, rejects the input.
                        if (VersionId == 160)
                            KeyBits = 40;
                        else
                            if (VersionId == 120)
                                KeyBits = TRC2ExpandedKeyLength;
                            else
                                if (VersionId == 58)
                                    KeyBits = TRC2ExpandedKeySize;
                                else
                                    if (VersionId >= 256)
                                        KeyBits = VersionId;
                                    else
                                        return false;
                        i++;
                    }
                    else
                        KeyBits = 32;
                    // KeyBits may already be changed by this point, so a false return does not
                    // leave it as the caller passed it.
                    if (i >= Tag2.Count)
                        return false;
                    if (Tag2.GetField(i).CheckType(0x04, false))
                        IV = ((TElASN1SimpleTag)Tag2.GetField(i)).FContent;
                    else
                        return false;
                    __Result = true;
                }
                finally
                {
                    object __tempObject = Tag;
                    SBUtils.__Global.FreeAndNil(ref __tempObject);
                    Tag = (SBASN1Tree.TElASN1ConstrainedTag)__tempObject;
                }
                return __Result;
            }
        }

        public static void WriteASN1Params(byte[] IV, int KeyBits, ref byte[] Params)
        {
            unchecked
            {
                SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
                try
                {
                    Tag.TagId = (byte)0x30;
                    SBASN1Tree.TElASN1SimpleTag Tag2;
                    int ARC2Version;
                    if (KeyBits != 32)
                    {
                        if (KeyBits == 40)
                            ARC2Version = 160;
                        else if (KeyBits == TRC2ExpandedKeyLength)
                            ARC2Version = 120;
                        else if (KeyBits == TRC2ExpandedKeySize)
                            ARC2Version = 58;
                        else
                            ARC2Version = KeyBits;

                        // ASN1WriteInteger below also sets TagId and stores the shortest encoding;
                        // for example, 160 becomes {0x00, 0xA0}.
                        Tag2 = (SBASN1Tree.TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                        Tag2.TagId = 2;
                        SBASN1Tree.__Global.ASN1WriteInteger(Tag2, ARC2Version);
                    }
                    (Tag2 = (SBASN1Tree.TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)))
                        .TagId = 4; Tag2.Content = IV;

                    // The code treats TagLen after the first SaveToBuffer call as the size needed.
                    // It replaces Params if the length differs, saves again, and trims Params to
                    // TagLen.
                    int TagLen = 0;
                    Tag.SaveToBuffer(ref Params, ref TagLen);
                    if (SBMath.__Global.Length(Params) != TagLen)
                        Params = new byte[TagLen];
                    Tag.SaveToBuffer(ref Params, ref TagLen);
                    SBUtils.__Global.SetLength(ref Params, TagLen);
                }
                finally
                {
                    object __tempObject = Tag;
                    SBUtils.__Global.FreeAndNil(ref __tempObject);
                    Tag = (SBASN1Tree.TElASN1ConstrainedTag)__tempObject;
                }

            }
        }
    }
}
