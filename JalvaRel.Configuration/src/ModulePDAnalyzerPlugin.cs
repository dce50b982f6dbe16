/*
 * Maps device type "PDAnalyzer" to the native ShowPDA configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModulePDAnalyzerPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "PDAnalyzer";
        public override string Method => "ShowPDA";
    }
}
