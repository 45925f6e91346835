namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// The c8y_Hardware fragment (JSON).
    /// </summary>
    public class JHardware
    {
        public string model { get; set; }
        public string revision { get; set; }
        public string serialNumber { get; set; }
    }
}
