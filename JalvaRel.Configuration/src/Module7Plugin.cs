/*
 * Maps device type "VIBRATION MONITOR" to the native ShowM7 dialog.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class Module7Plugin : BaseIHMPlugin
    {
        public override string TypeSoftware => "VIBRATION MONITOR";
        public override string Method => "ShowM7";
    }
}
