/*
 * Maps device type "TDMM10Zk" to the native ShowM10 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module10Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM10Zk";
        public override string Method => "ShowM10";
    }
}
