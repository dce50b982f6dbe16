/*
 * Maps device type "BLE" to the native ShowBLE configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleBLEPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "BLE";
        public override string Method => "ShowBLE";
    }
}
