/*
 * Maps device type "LTC Monitor v2" to the native ShowLTC2 dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleTAPV2Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "LTC Monitor v2";
        public override string Method => "ShowLTC2";
    }
}
