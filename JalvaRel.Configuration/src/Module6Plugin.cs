/*
 * Maps device type "TDMM6LOC" to the native ShowM6 configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module6Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM6LOC";
        public override string Method => "ShowM6";
    }
}
