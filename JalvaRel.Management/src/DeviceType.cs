namespace JalvaRel.Management
{
    /// <summary>
    /// A device type of devicetypes.xml: its code and the name shown for it.
    /// </summary>
    public class DeviceType
    {
        public string Type { get; set; }
        public string Title { get; set; }
    }
}
