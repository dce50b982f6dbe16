/*
 * Maps device type "TDMM9" to the native ShowM9 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module9Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM9";
        public override string Method => "ShowM9";
    }
}
