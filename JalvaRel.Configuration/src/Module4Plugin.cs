/*
 * Maps device type "TDMM4PD" to the native ShowM4_505 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module4Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM4PD";
        public override string Method => "ShowM4_505";
    }
}
