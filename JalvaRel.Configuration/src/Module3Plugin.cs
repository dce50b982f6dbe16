/*
 * Maps device type "TDMM3BM" to the native ShowM3 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module3Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM3BM";
        public override string Method => "ShowM3";
    }
}
