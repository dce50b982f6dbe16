/*
 * Maps device type "R2200" to the native ShowR2200 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleR2200Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "R2200";
        public override string Method => "ShowR2200";
    }
}
