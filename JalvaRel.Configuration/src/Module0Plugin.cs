/*
 * Maps device type "TDMM0MAIN" to the native ShowM0 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module0Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM0MAIN";
        public override string Method => "ShowM0";
    }
}
