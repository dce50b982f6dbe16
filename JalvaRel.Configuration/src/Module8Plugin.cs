/*
 * Maps device type "TDMM8OVM" to the native ShowM8 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module8Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM8OVM";
        public override string Method => "ShowM8";
    }
}
