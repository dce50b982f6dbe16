/*
 * Maps device type "ADM9" to the native ShowADM configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleADM9Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "ADM9";
        public override string Method => "ShowADM";
    }
}
