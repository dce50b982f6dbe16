/*
 * Maps device type "MDR" to the native ShowMDR configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleMDRPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "MDR";
        public override string Method => "ShowMDR";
    }
}
