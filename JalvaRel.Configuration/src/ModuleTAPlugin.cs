/*
 * Maps device type "TAP-MONITOR" to the native ShowTAP configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleTAPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TAP-MONITOR";
        public override string Method => "ShowTAP";
    }
}
