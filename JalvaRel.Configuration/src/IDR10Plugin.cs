/*
 * Maps device type "IDR-10" to the native ShowIDR10 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class IDR10Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "IDR-10";
        public override string Method => "ShowIDR10";
    }
}
