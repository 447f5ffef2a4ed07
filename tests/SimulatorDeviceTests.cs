/*
 * Runs Tracker and PressureDevice against a simulated manikin whose user-defined variables come
 * from a scenario file of "type, name[, initial value]" lines. Each test reads the variables back
 * by name to see which writes went through and how values were rounded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LaerdalSimulatorAPI;
using Xunit;

/// <summary>
/// Tracker and PressureDevice on a manikin of the stand-in simulator server, with a scenario file
/// that each test writes.
/// </summary>
public class SimulatorDeviceTests : IDisposable
{
    private readonly string scenarioFile = Path.GetTempFileName();
    private readonly IManikin manikin;

    public SimulatorDeviceTests()
    {
        // The starting values of t1Diam, t1IsEmpty and the femoral pressure let the tests tell a
        // skipped write from a written one.
        File.WriteAllText(scenarioFile, "string, t1DeviceInfo\ndouble, t1InsertDepth\ndouble, t1Roll\ndouble, t1Diam, 5\n"
            + "bool, t1IsIn\nbool, t1IsEmpty, true\ndouble, balloonPressureLeftFemoral, 12\nbool, balloonPressureLeftFemoralIsSetFromUI\n");
        Environment.SetEnvironmentVariable("SIMULATOR_SCENARIO_FILE", scenarioFile);
        manikin = Tools.CreateManikin(null, null);
        Assert.True(manikin.Connect("localhost", null));
        manikin.Initialize();
    }

    public void Dispose()
    {
        File.Delete(scenarioFile);
    }

    private T Variable<T>(string name)
    {
        // Single throws unless exactly one variable has the name, so a missing or duplicated
        // variable fails the test here.
        return manikin.GetUserDefinedVariables().Where(v => v.Name == name).Cast<T>().Single();
    }

    [Fact]
    public void TrackerWritesItsValuesAndTheDiameterOnlyWhenItMovesMoreThanATenth()
    {
        Tracker tracker = new Tracker(manikin, "t1");
        tracker.updateInfo("outer");
        // 5.05 differs from the stored 5 by only 0.05, so t1Diam stays 5 while the other values
        // are written. The 5.2 below moves it by 0.2 and is written.
        tracker.updateTrackerToolData(10, 20, 5.05, true, false);

        Assert.Equal("outer", Variable<IUserDefinedVariableString>("t1DeviceInfo").Value);
        Assert.Equal(10, Variable<IUserDefinedVariableDouble>("t1InsertDepth").Value);
        Assert.Equal(20, Variable<IUserDefinedVariableDouble>("t1Roll").Value);
        Assert.Equal(5, Variable<IUserDefinedVariableDouble>("t1Diam").Value);
        Assert.True(Variable<IUserDefinedVariableBool>("t1IsIn").Value);
        Assert.False(Variable<IUserDefinedVariableBool>("t1IsEmpty").Value);

        tracker.updateTrackerToolData(10, 20, 5.2, true, false);
        Assert.Equal(5.2, Variable<IUserDefinedVariableDouble>("t1Diam").Value);
    }

    [Fact]
    public void TrackerSummaryNeedsDepthAndRoll()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // The expected summary uses '.' as the decimal separator, so the culture is fixed for the
        // call and restored afterwards.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Tracker tracker = new Tracker(manikin, "t1");
            tracker.updateTrackerToolData(5.25, 181, 5, true, false);
            Assert.Equal("D: 5.00    Depth:  005.3    Rot:  181.0    In:  True    Empty: False", tracker.ToString());
            // A tracker that was never updated gives an empty summary.
            Assert.Equal(string.Empty, new Tracker(manikin, "t2").ToString());
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void PressureIsWrittenRoundedOnChangesAboveATenthUnlessSetFromTheUI()
    {
        PressureDevice device = new PressureDevice(manikin);
        IUserDefinedVariableDouble pressure = Variable<IUserDefinedVariableDouble>("balloonPressureLeftFemoral");

        // 12.08 is within a tenth of 12 and is not written, while 12.34 is written and lands as
        // 12.3. Once the IsSetFromUI flag is true, 20 is not written.
        device.updatePressureData(12.08);
        Assert.Equal(12, pressure.Value);
        device.updatePressureData(12.34);
        Assert.Equal(12.3, pressure.Value);

        Variable<IUserDefinedVariableBool>("balloonPressureLeftFemoralIsSetFromUI").Value = true;
        device.updatePressureData(20);
        Assert.Equal(12.3, pressure.Value);
    }
}
