/*
 * Maps "CDM-45" to ShowCDM45 and supplies "BREAK;" as its pre-show command.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleCDM45Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "CDM-45";
        public override string Method => "ShowCDM45";
        public override string PreShowCommand => "BREAK;";
    }
}
