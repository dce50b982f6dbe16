/*
 * Maps device type "BDM_CB" to the native ShowBDMCB configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleBDMCB : BaseIHMPlugin
    {
        public override string TypeSoftware => "BDM_CB";
        public override string Method => "ShowBDMCB";
    }
}
