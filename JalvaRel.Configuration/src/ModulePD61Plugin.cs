/*
 * Maps device type "PD61" to the native ShowPDAHF configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModulePD61Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "PD61";
        public override string Method => "ShowPDAHF";
    }
}
