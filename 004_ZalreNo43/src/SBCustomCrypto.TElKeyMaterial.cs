/*
 * Defines a base for key material whose members do nothing by default: GetValid reports false, and
 * Generate, Save and Load are empty virtual methods that subclasses can override.
 */
using SBUtils;
using SBConstants;
using SBStrUtils;
using SBUtilsCore;
using SBRandom;
using SBPublicKeyCrypto;
using SBASN1Tree;
using SBASN1;
using System.IO;

namespace SBCustomCrypto 
{
using SBTypes;

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElKeyMaterial
{
    protected virtual bool GetValid()
    {
        bool result = false;
        return result;
    }

    public virtual void Generate(int Bits)
    {
    }

    public virtual void Save(Stream Stream)
    {
    }

    public virtual void Load(Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Count)
    {
    }
  #region Properties
    /// <summary>
    /// Calls the virtual GetValid on every read, so an override decides the result and nothing is
    /// cached.
    /// </summary>
    public bool Valid { get { return GetValid(); } }
    #endregion

}

} // namespace
