/*
 * Maps "FILTERPD" to ShowAllCDMs, the same dialog as CDM-6/15/30/45.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleFilterpdPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "FILTERPD";
        public override string Method => "ShowAllCDMs";
    }
}
