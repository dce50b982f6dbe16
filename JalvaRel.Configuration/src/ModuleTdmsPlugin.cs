/*
 * Maps device type "TDM-S" to the native ShowTDMS configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleTDMSPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "TDM-S";
        public override string Method => "ShowTDMS";
    }
}
