/*
 * Maps device type "PDAnalyzer3" to the native ShowPDA3 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModulePDAnalyzer3Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "PDAnalyzer3";
        public override string Method => "ShowPDA3";
    }
}
