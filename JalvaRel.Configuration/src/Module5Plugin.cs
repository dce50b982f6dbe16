/*
 * Maps device type "TDMM5LTC" to the native ShowM5 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module5Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM5LTC";
        public override string Method => "ShowM5";
    }
}
