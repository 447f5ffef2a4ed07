using System.Globalization;
using Common.Model.SimManModel;
using MusbApi;

namespace Common.Model.MusbModel
{
    /// <summary>
    /// One USB device: a tracker, or the pressure device (the connection box). Reads run on the
    /// controller's worker thread while the window shows the results, so what the window reads is
    /// volatile.
    /// </summary>
    public class MusbDevice
    {
        private volatile bool ignored;
        private volatile bool valid;
        private volatile string dataString = "...";
        private float insertDepth, roll, diameter, pressure;
        private bool isIn, isEmpty;

        public MusbDevice(MusbDeviceId id, bool ignore)
        {
            Id = id;
            ignored = ignore;
        }

        public MusbDeviceId Id { get; private set; }

        public bool isIgnored()
        {
            return ignored;
        }

        internal void setIgnored(bool ignore)
        {
            ignored = ignore;
        }

        /// <summary>
        /// False until a read succeeds, and again after a read fails.
        /// </summary>
        public bool isValid()
        {
            return valid;
        }

        /// <summary>
        /// The readings of the last read, or the MusbStatus name while the last read failed.
        /// </summary>
        public string deviceDataToString()
        {
            return dataString;
        }

        internal void readData()
        {
            int status;
            if (Id == MusbDeviceId.PRESSURE)
            {
                status = Musb.ReadFloat((int)Id, (int)MusbSlotAccessor.MUSB_FloatConnectionBoxInflationPressure, out pressure);
            }
            else
            {
                status = Musb.ReadTracker((int)Id, out insertDepth, out roll, out diameter, out isIn, out isEmpty);
            }
            valid = status == (int)MusbStatus.MUSB_StatusOK;
            if (!valid)
            {
                dataString = ((MusbStatus)status).ToString();
            }
            else if (Id == MusbDeviceId.PRESSURE)
            {
                dataString = string.Format(CultureInfo.InvariantCulture, "Pressure: {0:0.0}", pressure);
            }
            else
            {
                dataString = string.Format(CultureInfo.InvariantCulture, "Depth: {0:0.0}  Roll: {1:0.0}  Diam: {2:0.0}  In: {3}  Empty: {4}",
                    insertDepth, roll, diameter, isIn, isEmpty);
            }
        }

        /// <summary>
        /// Hands the last readings to the simulator-side device.
        /// </summary>
        internal void updateSimManDevice(SimManDevice smDevice)
        {
            SmTrackerDevice tracker = smDevice as SmTrackerDevice;
            if (tracker != null)
            {
                tracker.updateTrackerData(insertDepth, roll, diameter, isIn, isEmpty);
            }
            SmPressureDevice pressureDevice = smDevice as SmPressureDevice;
            if (pressureDevice != null)
            {
                pressureDevice.updatePressureData(pressure);
            }
        }

        /// <summary>
        /// Writes the tool size range that the simulator sets for a tracker to the device.
        /// </summary>
        internal void updateFromSimManDevice(SimManDevice smDevice)
        {
            SmTrackerDevice tracker = smDevice as SmTrackerDevice;
            double minToolSize, maxToolSize;
            if (tracker != null && tracker.getToolSizeRange(out minToolSize, out maxToolSize))
            {
                Musb.WriteToolSizeRange((int)Id, (float)minToolSize, (float)maxToolSize);
            }
        }
    }
}
