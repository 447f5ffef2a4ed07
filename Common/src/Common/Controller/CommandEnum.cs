namespace Common.Controller
{
    /// <summary>
    /// Commands that are sent between the controllers
    /// </summary>
    public enum CommandEnum
    {
        /// <summary>
        /// No command
        /// </summary>
        Noop                        = 0,
        /// <summary>
        /// Connect the manikin
        /// </summary>
        ConnectManikin              = 1,
        /// <summary>
        /// Connect the miniusb
        /// </summary>
        SetupMiniUsb                = 2,
        /// <summary>
        /// Connect the manikin (direct call)
        /// </summary>
        SetupManikin                = 3,
        /// <summary>
        /// Update the manikin heartbeat and pulse frequency
        /// </summary>
        UpdateHeartBeat             = 4,
        /// <summary>
        /// Update why the Laerdal tick is goign wrong
        /// </summary>
        CheckLaerdalTick            = 5,
        /// <summary>
        /// Update the local device data variable
        /// </summary>
        SyncDeviceData              = 6,
        /// <summary>
        /// Update the local server data variable
        /// </summary>
        UpdateServerData            = 7,
        /// <summary>
        /// Get the status of the manikin (miniusb, manikin..)
        /// </summary>
        SendStatusString            = 8,
        /// <summary>
        /// Get the version of the Laerdal server
        /// </summary>
        SendServerVersion           = 9,
        /// <summary>
        /// Check the connection
        /// </summary>
        CheckConnection             = 10,
        /// <summary>
        /// Disconnect and clear the manikin
        /// </summary>
        DisconnectAndClearManikin   = 11,
        /// <summary>
        /// Pause the simulation
        /// </summary>
        Pause                       = 12,
        /// <summary>
        /// Start the simulation
        /// </summary>
        Start                       = 13
    }
}
