/*
 * Registers "KIV110/3" for type lookup only; Show returns at once without opening a dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleKIV3Plugin : BaseIHMPlugin
    {
        public override PluginType Type => PluginType.TypeResolveOnly;
        public override string TypeSoftware => "KIV110/3";
        public override string Method => null;
    }
}
