/*
 * Maps device type "TDMM3F" to the native ShowM3F configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleTDM3FPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDMM3F";
        public override string Method => "ShowM3F";
    }
}
