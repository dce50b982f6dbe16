/*
 * Maps "PD72" to ShowGISDM, the same dialog as GIS-DM.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModulePD72Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "PD72";
        public override string Method => "ShowGISDM";
    }
}
