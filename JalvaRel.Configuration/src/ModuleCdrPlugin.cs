/*
 * Maps device type "CDR" to ShowGISDM, the dialog GIS-DM also uses.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleCDRPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "CDR";
        public override string Method => "ShowGISDM";
    }
}
