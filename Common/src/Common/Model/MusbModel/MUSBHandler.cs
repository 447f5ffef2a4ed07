using System;
using System.Collections.Generic;
using Common.Model.LleapModel;
using Common.Model.SimManModel;
using MusbApi;

namespace Common.Model.MusbModel
{
    /// <summary>
    /// Keeps the connected USB devices, reads them and exchanges their data with the simulator-side
    /// devices. The window calls it on the UI thread while the controller's worker calls it too, so
    /// the list is locked and getDevices gives a snapshot. It does not log, since Logger needs WPF.
    /// </summary>
    public class MUSBHandler
    {
        private readonly object lockObject = new object();
        private List<MusbDevice> devices = new List<MusbDevice>();
        private volatile bool scanned;
        private volatile bool ignoreConnectionDevice;

        public List<MusbDevice> getDevices()
        {
            lock (lockObject)
            {
                return new List<MusbDevice>(devices);
            }
        }

        /// <summary>
        /// Adds the devices that the device library now finds and removes those gone; an ignored
        /// pressure device stays.
        /// </summary>
        public void CheckForNewOrRemovedDevices()
        {
            int[] deviceIds;
            if (Musb.GetConnectedDevices(out deviceIds) != (int)MusbStatus.MUSB_StatusOK)
            {
                deviceIds = new int[0];
            }
            lock (lockObject)
            {
                devices.RemoveAll(device => Array.IndexOf(deviceIds, (int)device.Id) < 0 && !device.isIgnored());
                foreach (int deviceId in deviceIds)
                {
                    MusbDeviceId id = (MusbDeviceId)deviceId;
                    if (Enum.IsDefined(typeof(MusbDeviceId), id) && getDevice(id) == null)
                    {
                        devices.Add(new MusbDevice(id, id == MusbDeviceId.PRESSURE && ignoreConnectionDevice));
                    }
                }
                scanned = true;
            }
        }

        public void readMusbDeviceData()
        {
            foreach (MusbDevice device in getDevices())
            {
                if (!device.isIgnored())
                {
                    device.readData();
                }
            }
        }

        /// <summary>
        /// Every device is present and valid; the pressure device is excused while ignored.
        /// </summary>
        public bool isMusbDevicesSetup()
        {
            return getMusbDeviceStatusString() == LLEAPComConstants.AppStatusOk;
        }

        /// <summary>
        /// The trackers are checked before the pressure device, so a tracker error is reported first.
        /// </summary>
        public string getMusbDeviceStatusString()
        {
            if (!scanned)
            {
                return LLEAPComConstants.AppStatusUndefined;
            }
            foreach (MusbDeviceId id in Enum.GetValues(typeof(MusbDeviceId)))
            {
                if (!isDeviceReady(id))
                {
                    return id == MusbDeviceId.PRESSURE ? LLEAPComConstants.AppStatusPressureDeviceError : LLEAPComConstants.AppStatusTrackerError;
                }
            }
            return LLEAPComConstants.AppStatusOk;
        }

        /// <summary>
        /// The pressure device is the connection box; while ignored it is neither read nor required.
        /// </summary>
        public void setIgnoreConnectionDevice(bool ignore)
        {
            ignoreConnectionDevice = ignore;
            MusbDevice device = getDevice(MusbDeviceId.PRESSURE);
            if (device != null)
            {
                device.setIgnored(ignore);
            }
        }

        /// <summary>
        /// Releases the connection box in the device library until a scan finds it again.
        /// </summary>
        public void dropConnectionBox()
        {
            Musb.DropDevice((int)MusbDeviceId.PRESSURE);
        }

        public void updateSimManDeviceData(Dictionary<MusbDeviceId, SimManDevice> smDevices)
        {
            forEachReadyDevice(smDevices, (device, smDevice) => device.updateSimManDevice(smDevice));
        }

        public void updateFromSimManDevices(Dictionary<MusbDeviceId, SimManDevice> smDevices)
        {
            forEachReadyDevice(smDevices, (device, smDevice) => device.updateFromSimManDevice(smDevice));
        }

        public void releaseDevices()
        {
            Musb.Close();
        }

        private void forEachReadyDevice(Dictionary<MusbDeviceId, SimManDevice> smDevices, Action<MusbDevice, SimManDevice> action)
        {
            foreach (MusbDevice device in getDevices())
            {
                SimManDevice smDevice;
                if (device.isValid() && !device.isIgnored() && smDevices.TryGetValue(device.Id, out smDevice))
                {
                    action(device, smDevice);
                }
            }
        }

        private bool isDeviceReady(MusbDeviceId id)
        {
            if (id == MusbDeviceId.PRESSURE && ignoreConnectionDevice)
            {
                return true;
            }
            MusbDevice device = getDevice(id);
            return device != null && device.isValid();
        }

        private MusbDevice getDevice(MusbDeviceId id)
        {
            return getDevices().Find(device => device.Id == id);
        }
    }
}
