/*
 * Maps device type "TDMM2FR" to the native ShowM2 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module2Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM2FR";
        public override string Method => "ShowM2";
    }
}
