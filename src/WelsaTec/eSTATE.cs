namespace WelsaTec
{
    /// <summary>
    /// Where the OTA transfer stands; the transfer watchdog reads it.
    /// </summary>
    enum eSTATE
    {
        STATE_NULL,
        STATE_PREPARE,
        STATE_TRANSFERING,
        STATE_TRANSFER_SEND,
        STATE_TRANSFER_RECEIVE,
        STATE_PASS,
        STATE_TRANSFERED
    }
}
