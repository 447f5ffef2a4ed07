/*
 * Binds six user-defined variables whose names are the given prefix plus a fixed suffix, then
 * writes tracker readings into whichever were found and formats them as a status line. Lookup
 * happens once in the constructor through InitTracker, which can be called again to retry; fields
 * stay null when the manikin is not connected, the list is null or a name is absent.
 */
using System;
using System.Collections.Generic;
using LaerdalSimulatorAPI;
using System.Text;

/// <summary>
/// This class handles reading and writing of the user defined variables of a tracker, named by the given prefix
/// </summary>
public class Tracker
{
    private IUserDefinedVariableString deviceInfo;
    private IUserDefinedVariableDouble insertDepth;
    private IUserDefinedVariableDouble roll;
    private IUserDefinedVariableDouble diam;
    private IUserDefinedVariableBool isIn;
    private IUserDefinedVariableBool isEmpty;
    private string _prefix;
    /// <summary>
    /// Reused by ToString and cleared on each call, so formatting a status line does not allocate a
    /// new builder.
    /// </summary>
    StringBuilder sb;

    public Tracker(IManikin manikin, string prefix)
    {
        deviceInfo = null;
        insertDepth = null;
        roll = null;
        diam = null;
        isIn = null;
        isEmpty = null;
        _prefix = prefix;
        sb = new StringBuilder(70);
        InitTracker(manikin);
    }

    public void InitTracker(IManikin manikin)
    {
        if (!manikin.IsConnected)
            return;
        try
        {
            IEnumerable<IUserDefinedVariable> variables = manikin.GetUserDefinedVariables();
            if (variables == null)
                return;

            // With prefix P the loop matches names such as PInsertDepth and PIsEmpty exactly; a
            // variable of the wrong type throws on the cast and the catch ends the scan.
            foreach (IUserDefinedVariable v in variables)
            {
                if (v.Name.Equals(_prefix + "DeviceInfo"))
                    deviceInfo = (IUserDefinedVariableString) v;

                if (v.Name.Equals(_prefix + "InsertDepth"))
                    insertDepth = (IUserDefinedVariableDouble)v;

                if (v.Name.Equals(_prefix + "Roll"))
                    roll = (IUserDefinedVariableDouble)v;

                if (v.Name.Equals(_prefix + "Diam"))
                    diam = (IUserDefinedVariableDouble)v;

                if (v.Name.Equals(_prefix + "IsIn"))
                    isIn = (IUserDefinedVariableBool)v;

                if (v.Name.Equals(_prefix + "IsEmpty"))
                    isEmpty = (IUserDefinedVariableBool)v;
            }
        }
        catch (Exception)
        {
        }
    }

    public void updateInfo(string deviceInfo)
    {
        if (this.deviceInfo != null)
            this.deviceInfo.Value = deviceInfo;
    }

    /// <summary>
    /// Each value is written only if its variable was found; diameter alone is filtered, written
    /// only when it differs from the stored value by more than 0.1, so with 5.0 stored, passing
    /// 5.08 leaves 5.0.
    /// </summary>
    public void updateTrackerToolData(double insertDepth, double roll, double diam, bool isIn, bool isEmpty)
    {
        if (this.insertDepth != null)
            this.insertDepth.Value = insertDepth;

        if (this.roll != null)
            this.roll.Value = roll;

        if (this.diam != null && Math.Abs(this.diam.Value - diam) > 0.1)
            this.diam.Value = diam;
        
        if (this.isIn != null)
            this.isIn.Value = isIn;

        if (this.isEmpty != null)
            this.isEmpty.Value = isEmpty;
    }

    public override string ToString()
    {
        // Depth and roll are required for any output; the diameter, in and empty parts are simply
        // left out when their variables are missing.
        if (insertDepth == null || roll == null)
            return string.Empty;

        sb.Clear();
        if(diam != null)
            sb.AppendFormat("D: {0,4:#0.00}    ", this.diam.Value);
        // "#000.0" pads to three integer digits and one decimal, so 12.34 prints as 012.3,
        // right-aligned in six characters.
        sb.AppendFormat("Depth: {0,6:#000.0}    ", this.insertDepth.Value);
        sb.AppendFormat("Rot: {0,6:#000.0}    ", this.roll.Value);
        if(isIn != null)
            sb.AppendFormat("In: {0,5:0}    ", this.isIn.Value);
        if (isEmpty != null)
            sb.AppendFormat("Empty: {0}", isEmpty.Value);
        return sb.ToString();
    }
}
