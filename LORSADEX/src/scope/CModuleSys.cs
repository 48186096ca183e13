/*
 * Registers a Sys module with the parent device and adds no members of its own.
 */
using drabetia.share.utils;


namespace lorsadex.scope
{
    internal class CModuleSys : CModule
    {
        public CModuleSys(CMedDevice parentMedDevice)
            : base(lorsadex.data.scope.wave.eModule.Sys, parentMedDevice)
        {
        }

    }

}
