/*
 * Registers a system module with its parent device, adding nothing beyond the base CModule.
 */
using lorsadex.scope;
using lorsadex.data.scope.wave;
using drabetia.share.utils;


namespace lorsadex.scope
{
    class CModuleSys : CModule
    {

        public CModuleSys(CMedDevice parentMedDevice)
            : base(eModule.Sys, parentMedDevice)
        {
        }
    }
}
