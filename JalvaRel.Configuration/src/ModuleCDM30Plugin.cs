/*
 * Maps "CDM-30" to ShowCDM30 and supplies "BREAK;" as its pre-show command.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleCDM30Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "CDM-30";
        public override string Method => "ShowCDM30";
        public override string PreShowCommand => "BREAK;";
    }
}
