/*
 * Maps "PD71T" to ShowPDA, the same dialog PDAnalyzer uses.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModulePD71TPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "PD71T";
        public override string Method => "ShowPDA";
    }
}
