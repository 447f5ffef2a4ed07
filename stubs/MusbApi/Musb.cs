// Stand-in for the USB device library that MusbEnum.cs mirrors, not the real one: only the calls
// that MUSBHandler makes, answering with the library's integer status codes. The connected devices
// and their readings come from a text file, by default usb-devices.txt beside the program; the
// USB_DEVICE_FILE environment variable points at another one. The file is read again on each call,
// so editing it plugs or unplugs a device or moves a tool. A line is "id readings..." ('#' starts a
// comment): a tracker (ids 1, 2, 3, 5) has insert depth, roll, diameter, in and empty; the pressure
// device (id 7) has the connection box inflation pressure.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MusbApi
{
    public static class Musb
    {
        public const string DeviceFileSetting = "USB_DEVICE_FILE";

        private const int StatusOK = 0x00;
        private const int StatusNoDeviceFound = 0x101;
        private const int StatusInvalidReply = 0x104;
        private const int StatusInvalidDeviceType = 0x106;
        private const int StatusInvalidParameter = 0x107;
        private const int StatusDeviceWasDropped = 0x109;
        private const int PressureDeviceId = 7;
        private const int FloatConnectionBoxInflationPressure = 0x3E9;

        private static readonly object lockObject = new object();
        private static readonly HashSet<int> dropped = new HashSet<int>();
        private static readonly Dictionary<int, float[]> toolSizeRanges = new Dictionary<int, float[]>();

        /// <summary>
        /// The ids of the connected devices; a dropped device that is listed is found again.
        /// </summary>
        public static int GetConnectedDevices(out int[] deviceIds)
        {
            Dictionary<int, string[]> devices = ReadDeviceFile();
            deviceIds = new int[devices.Count];
            devices.Keys.CopyTo(deviceIds, 0);
            lock (lockObject)
            {
                dropped.ExceptWith(deviceIds);
            }
            return devices.Count == 0 ? StatusNoDeviceFound : StatusOK;
        }

        public static int ReadTracker(int deviceId, out float insertDepth, out float roll, out float diameter, out bool isIn, out bool isEmpty)
        {
            insertDepth = roll = diameter = 0;
            isIn = isEmpty = false;
            string[] readings;
            int status = ReadDevice(deviceId, out readings);
            if (status != StatusOK)
            {
                return status;
            }
            if (deviceId == PressureDeviceId)
            {
                return StatusInvalidDeviceType;
            }
            bool parsed = readings.Length == 5
                && float.TryParse(readings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out insertDepth)
                && float.TryParse(readings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out roll)
                && float.TryParse(readings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out diameter)
                && bool.TryParse(readings[3], out isIn)
                && bool.TryParse(readings[4], out isEmpty);
            return parsed ? StatusOK : StatusInvalidReply;
        }

        public static int ReadFloat(int deviceId, int slot, out float value)
        {
            value = 0;
            string[] readings;
            int status = ReadDevice(deviceId, out readings);
            if (status != StatusOK)
            {
                return status;
            }
            if (deviceId != PressureDeviceId)
            {
                return StatusInvalidDeviceType;
            }
            if (slot != FloatConnectionBoxInflationPressure)
            {
                return StatusInvalidParameter;
            }
            bool parsed = readings.Length == 1
                && float.TryParse(readings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return parsed ? StatusOK : StatusInvalidReply;
        }

        /// <summary>
        /// Sets the range of tool sizes that a tracker accepts; ReadToolSizeRange gives it back.
        /// </summary>
        public static int WriteToolSizeRange(int deviceId, float minToolSize, float maxToolSize)
        {
            string[] readings;
            int status = ReadDevice(deviceId, out readings);
            if (status == StatusOK && deviceId == PressureDeviceId)
            {
                status = StatusInvalidDeviceType;
            }
            if (status == StatusOK)
            {
                lock (lockObject)
                {
                    toolSizeRanges[deviceId] = new[] { minToolSize, maxToolSize };
                }
            }
            return status;
        }

        public static int ReadToolSizeRange(int deviceId, out float minToolSize, out float maxToolSize)
        {
            float[] range;
            lock (lockObject)
            {
                toolSizeRanges.TryGetValue(deviceId, out range);
            }
            minToolSize = range == null ? 0 : range[0];
            maxToolSize = range == null ? 0 : range[1];
            return range == null ? StatusInvalidParameter : StatusOK;
        }

        /// <summary>
        /// Releases the device: its calls answer DeviceWasDropped until a scan finds it again.
        /// </summary>
        public static int DropDevice(int deviceId)
        {
            lock (lockObject)
            {
                dropped.Add(deviceId);
            }
            return StatusOK;
        }

        /// <summary>
        /// Releases every connected device.
        /// </summary>
        public static int Close()
        {
            int[] deviceIds;
            GetConnectedDevices(out deviceIds);
            lock (lockObject)
            {
                dropped.UnionWith(deviceIds);
            }
            return StatusOK;
        }

        private static int ReadDevice(int deviceId, out string[] readings)
        {
            lock (lockObject)
            {
                if (dropped.Contains(deviceId))
                {
                    readings = null;
                    return StatusDeviceWasDropped;
                }
            }
            return ReadDeviceFile().TryGetValue(deviceId, out readings) ? StatusOK : StatusNoDeviceFound;
        }

        private static Dictionary<int, string[]> ReadDeviceFile()
        {
            string file = Environment.GetEnvironmentVariable(DeviceFileSetting)
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usb-devices.txt");
            Dictionary<int, string[]> devices = new Dictionary<int, string[]>();
            if (!File.Exists(file))
            {
                return devices;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int deviceId;
                if (parts.Length > 0 && !parts[0].StartsWith("#") && int.TryParse(parts[0], out deviceId))
                {
                    string[] readings = new string[parts.Length - 1];
                    Array.Copy(parts, 1, readings, 0, readings.Length);
                    devices[deviceId] = readings;
                }
            }
            return devices;
        }
    }
}
