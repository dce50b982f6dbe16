/*
 * Maps device type "AR700" to ShowAR700 and restates the default CanShow plugin type.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleAR700Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "AR700";
        public override string Method => "ShowAR700";
        public override PluginType Type => PluginType.CanShow;
    }
}
