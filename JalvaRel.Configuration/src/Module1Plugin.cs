/*
 * Maps device type "TDMM1TM" to the native ShowM1 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module1Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM1TM";
        public override string Method => "ShowM1";
    }
}
