/*
 * Maps device type "TDMM2FRv2" to the native ShowM23 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module2v2Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM2FRv2";
        public override string Method => "ShowM23";
    }
}
