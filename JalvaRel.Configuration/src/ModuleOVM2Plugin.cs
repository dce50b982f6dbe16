/*
 * Maps "OVMV2" to ShowGISDM, sharing that dialog with GIS-DM, CDR and PD72.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleOVM2Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "OVMV2";
        public override string Method => "ShowGISDM";
    }
}
