/*
 * Maps "CDM-6/15/30/45" to ShowAllCDMs, the export FILTERPD also uses.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleCDM6153045Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "CDM-6/15/30/45";
        public override string Method => "ShowAllCDMs";
    }
}
