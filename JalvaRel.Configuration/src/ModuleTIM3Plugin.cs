/*
 * Maps "TIM3" to ShowTIM3 and, as an IDeviceIdSetter, passes device IDs through the base
 * SetDeviceId to the native SetDeviceId export.
 */
namespace JalvaRel.Configuration.Plugins
{
    public class ModuleTIM3Plugin : BaseIHMPlugin, IDeviceIdSetter
    {
        public override string TypeSoftware => "TIM3";
        public override string Method => "ShowTIM3";
        public string SetterMethod => "SetDeviceId";

        public void SetDeviceId(DeviceIdInfo deviceInfo)
        {
            SetDeviceId(deviceInfo, SetterMethod);
        }
    }
}
