/*
 * Drives MUSBHandler against a plain-text device file with one device per line, and each test
 * publishes the file's path through USB_DEVICE_FILE. Scan rewrites the file, lets the handler add
 * or remove devices, then reads their data. Rewriting the file and calling readMusbDeviceData
 * alone only refreshes readings. The tests check the status string, device validity, and the
 * ignored and dropped states of the pressure device.
 */
using System;
using System.IO;
using Common.Model.LleapModel;
using Common.Model.MusbModel;
using Xunit;

/// <summary>
/// MUSBHandler through the stand-in device library, on a device file that each test writes.
/// </summary>
public class MUSBHandlerTests : IDisposable
{
    private const string AllDevices = "1 120.5 45 6 true false\n2 80 10 5 true false\n3 0 0 0 false true\n5 35.5 90 4 true false\n7 12.34\n";
    private readonly string deviceFile = Path.GetTempFileName();
    private readonly MUSBHandler handler = new MUSBHandler();

    public MUSBHandlerTests()
    {
        // xUnit makes a new instance per test, so each test gets its own file. The handler is
        // already built by this point and picks up the path when it scans.
        Environment.SetEnvironmentVariable("USB_DEVICE_FILE", deviceFile);
    }

    public void Dispose()
    {
        File.Delete(deviceFile);
    }

    /// <summary>
    /// The file must be written before the scan, and devices must be added or dropped before their
    /// data is read.
    /// </summary>
    private void Scan(string devices)
    {
        File.WriteAllText(deviceFile, devices);
        handler.CheckForNewOrRemovedDevices();
        handler.readMusbDeviceData();
    }

    private MusbDevice Device(MusbDeviceId id)
    {
        return handler.getDevices().Find(device => device.Id == id);
    }

    [Fact]
    public void StatusTextFollowsTheDevicesFound()
    {
        Assert.Equal(LLEAPComConstants.AppStatusUndefined, handler.getMusbDeviceStatusString());

        Scan(AllDevices);
        Assert.Equal(LLEAPComConstants.AppStatusOk, handler.getMusbDeviceStatusString());
        Assert.True(handler.isMusbDevicesSetup());

        Scan(AllDevices.Replace("2 80 10 5 true false\n", ""));
        Assert.Null(Device(MusbDeviceId.MIDDLE));
        Assert.Equal(4, handler.getDevices().Count);
        Assert.Equal(LLEAPComConstants.AppStatusTrackerError, handler.getMusbDeviceStatusString());
        Assert.False(handler.isMusbDevicesSetup());

        Scan(AllDevices.Replace("7 12.34\n", ""));
        Assert.Equal(LLEAPComConstants.AppStatusPressureDeviceError, handler.getMusbDeviceStatusString());

        handler.setIgnoreConnectionDevice(true);
        Assert.Equal(LLEAPComConstants.AppStatusOk, handler.getMusbDeviceStatusString());
        Assert.True(handler.isMusbDevicesSetup());
    }

    [Fact]
    public void ReadingsShowUntilAReadFails()
    {
        Scan(AllDevices);
        Assert.Equal("Depth: 120.5  Roll: 45.0  Diam: 6.0  In: True  Empty: False", Device(MusbDeviceId.OUTER).deviceDataToString());
        Assert.Equal("Pressure: 12.3", Device(MusbDeviceId.PRESSURE).deviceDataToString());

        // Cutting device 3 down to two numbers makes INNER invalid. There is no rescan, so the
        // same object stays listed and recovers on the next good read.
        File.WriteAllText(deviceFile, AllDevices.Replace("3 0 0 0 false true", "3 0 0"));
        handler.readMusbDeviceData();
        MusbDevice inner = Device(MusbDeviceId.INNER);
        Assert.False(inner.isValid());
        Assert.Equal("MUSB_StatusInvalidReply", inner.deviceDataToString());
        Assert.Equal(LLEAPComConstants.AppStatusTrackerError, handler.getMusbDeviceStatusString());

        File.WriteAllText(deviceFile, AllDevices);
        handler.readMusbDeviceData();
        Assert.True(inner.isValid());
    }

    [Fact]
    public void DroppedConnectionBoxStaysIgnoredUntilAScanFindsItAgain()
    {
        Scan(AllDevices);
        handler.setIgnoreConnectionDevice(true);
        handler.dropConnectionBox();
        Scan(AllDevices.Replace("7 12.34\n", ""));
        MusbDevice pressure = Device(MusbDeviceId.PRESSURE);
        Assert.True(pressure.isIgnored());
        Assert.Equal(LLEAPComConstants.AppStatusOk, handler.getMusbDeviceStatusString());

        File.WriteAllText(deviceFile, AllDevices);
        handler.setIgnoreConnectionDevice(false);
        handler.readMusbDeviceData();
        Assert.Equal("MUSB_StatusDeviceWasDropped", pressure.deviceDataToString());
        Assert.Equal(LLEAPComConstants.AppStatusPressureDeviceError, handler.getMusbDeviceStatusString());

        handler.CheckForNewOrRemovedDevices();
        handler.readMusbDeviceData();
        Assert.True(pressure.isValid());
    }
}
