/*
 * Finds two user-defined variables on a connected manikin by exact name, a pressure value and a
 * flag, then pushes pressure readings into the first unless the flag is set. Either field stays
 * null when not found, and updates skip whatever is missing.
 */
using System;
using System.Collections.Generic;
using LaerdalSimulatorAPI;

public class PressureDevice
{
    private IUserDefinedVariableDouble pressure;
    private IUserDefinedVariableBool pressureIsSetFromUI;

    public PressureDevice(IManikin manikin)
    {
        pressure = null;
        pressureIsSetFromUI = null;
        InitPressureDevice(manikin);
    }

    public void InitPressureDevice(IManikin manikin)
    {
        if (!manikin.IsConnected)
            return;
        // A failed cast ends the lookup silently, keeping whatever was matched before it.
        try
        {
            IEnumerable<IUserDefinedVariable> variables = manikin.GetUserDefinedVariables();
            if (variables == null)
                return;

            foreach (IUserDefinedVariable v in variables)
            {
                if (v.Name.Equals("balloonPressureLeftFemoral"))
                    pressure = (IUserDefinedVariableDouble)v;

                if (v.Name.Equals("balloonPressureLeftFemoralIsSetFromUI"))
                    pressureIsSetFromUI = (IUserDefinedVariableBool)v;
            }
        }
        catch (Exception)
        {
        }
    }

    public void updatePressureData(double p)
    {
        if (pressureIsSetFromUI != null && pressureIsSetFromUI.Value)
            return;

        // Writes only on a change above 0.1 and stores the value rounded to one decimal: with 10.0
        // stored, 10.05 is ignored and 10.26 is written as 10.3.
        if (pressure != null && Math.Abs(pressure.Value - p) > 0.1)
            pressure.Value = Math.Round(p, 1);
    }
}
