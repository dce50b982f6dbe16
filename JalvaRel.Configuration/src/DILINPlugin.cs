/*
 * Maps device type "DILIN" to the native ShowDiLin configuration dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class DILINPlugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "DILIN";
        public override string Method => "ShowDiLin";
    }
}
