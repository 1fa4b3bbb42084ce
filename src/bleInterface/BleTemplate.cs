namespace bleInterface
{
    /// <summary>
    /// Holds the Bluetooth LE device that the update page talks to.
    /// </summary>
    public class BleTemplate
    {
        public BleDevice BleDevice { get; set; }
    }
}
