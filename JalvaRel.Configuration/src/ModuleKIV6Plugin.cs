/*
 * Registers "KIV110/6" for type lookup only; Show returns at once without opening a dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleKIV6Plugin : BaseIHMPlugin
    {
        public override PluginType Type => PluginType.TypeResolveOnly;
        public override string TypeSoftware => "KIV110/6";
        public override string Method => null;
    }
}
