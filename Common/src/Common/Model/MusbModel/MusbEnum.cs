/*
 * Maps the numeric status codes, device identifiers and slot accessor of the MUSB API to named
 * enum members, so raw integers from the API can be cast to readable values.
 */
namespace Common.Model.MusbModel
{
    /// <summary>
    /// Laerdal API MusbStatus
    /// </summary>
    public enum MusbStatus
    {
        /// <summary>
        /// Only zero means success; BufferTooSmall stands apart at 0xFF, while the other errors run
        /// consecutively from 0x100.
        /// </summary>
        MUSB_StatusOK                   = 0x00,
        MUSB_BufferTooSmall             = 0xFF,
        MUSB_StatusUnknownError         = 0x100,
        MUSB_StatusNoDeviceFound        = 0x101,
        MUSB_StatusUserAborted          = 0x102,
        MUSB_StatusUsbError             = 0x103,
        MUSB_StatusInvalidReply         = 0x104,
        MUSB_StatusInvalidDeviceIndex   = 0x105,
        MUSB_StatusInvalidDeviceType    = 0x106,
        MUSB_StatusInvalidParameter     = 0x107,
        MUSB_StatusUnsupportedFeature   = 0x108,
        MUSB_StatusDeviceWasDropped     = 0x109,
        MUSB_StatusUSBTimeOut           = 0x10A
    }

    /// <summary>
    /// Laerdal API MusbDeviceId
    /// </summary>
    public enum MusbDeviceId
    {
        /// <summary>
        /// Values skip 4 and 6, so casting those integers yields an unnamed value.
        /// </summary>
        OUTER       = 1,
        MIDDLE      = 2,
        INNER       = 3,
        SINGLE      = 5,
        PRESSURE    = 7
    }

    public enum MusbSlotAccessor
    {
        MUSB_FloatConnectionBoxInflationPressure = 0x3E9
    }
}
