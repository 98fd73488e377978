/*
 * Enumerates application kinds with fixed numeric values, where All is zero and so the default.
 */
using Sage.PL.PWF.Defs;
using System.Xml.Serialization;

namespace Sage.PL.PWF.ApplicationLayer
{
    public enum ApplicationType
    { All = 0, HM = 1, FK = 2, MK = 3 };
}
