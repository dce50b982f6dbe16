/*
 * Maps device type "OVM" to the native ShowOVM configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleOVMPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "OVM";
        public override string Method => "ShowOVM";
    }
}
