/*
 * Maps device type "CT-Relay" to the native ShowCTRelay configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleCtRelayPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "CT-Relay";
        public override string Method => "ShowCTRelay";
    }
}
