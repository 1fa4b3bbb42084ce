namespace BLE_Common
{
    /// <summary>
    /// What a BleViewModel.MessageChanged call reports.
    /// </summary>
    public enum MsgType
    {
        Connect_Result,
        Device_Added,
        SendCmd_Result,
        Notify_Event
    }
}
