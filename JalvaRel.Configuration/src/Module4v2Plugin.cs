/*
 * Maps device type "TDMM4PDv2" to the native ShowM4_506 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module4v2Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM4PDv2";
        public override string Method => "ShowM4_506";
    }
}
