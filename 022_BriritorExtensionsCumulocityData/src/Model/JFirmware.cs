namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// The c8y_Firmware fragment (JSON).
    /// </summary>
    public class JFirmware
    {
        public string name { get; set; }
        public string version { get; set; }
    }
}
