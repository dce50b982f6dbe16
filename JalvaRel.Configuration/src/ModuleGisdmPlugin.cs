/*
 * Maps device type "GIS-DM" to the native ShowGISDM configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleGISDMPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "GIS-DM";
        public override string Method => "ShowGISDM";
    }
}
