/*
 * Maps "CDM-15" to ShowCDM15 and supplies "BREAK;" as its pre-show command.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleCDM15Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "CDM-15";
        public override string Method => "ShowCDM15";
        public override string PreShowCommand => "BREAK;";
    }
}
