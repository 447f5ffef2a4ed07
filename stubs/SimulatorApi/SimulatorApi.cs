// Stand-in for the simulator API, not the real one: only the members that ManikinCom, Tracker,
// PressureDevice and MessagesModel call, answered by the plain in-process simulator server in
// SimulatorServer.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LaerdalSimulatorAPI
{
    public interface IManikin
    {
        bool IsConnected { get; }
        bool Connect(string serverName, Action<bool> disconnectHandler);
        void Initialize();
        bool CheckConnection();
        IEnumerable<IUserDefinedVariable> GetUserDefinedVariables();
        void ResetParameters();
        IParameterModelInteger GetParameterModelInteger(string name);
        IParameterAppEventBool GetParameterAppEventBool(string name);
        void ProcessDataFromServer();
        void RemoveClient();
        void Disconnect();
    }

    public interface IUserDefinedVariable
    {
        string Name { get; }
    }

    public interface IUserDefinedVariableString : IUserDefinedVariable
    {
        string Value { get; set; }
    }

    public interface IUserDefinedVariableDouble : IUserDefinedVariable
    {
        double Value { get; set; }
    }

    public interface IUserDefinedVariableBool : IUserDefinedVariable
    {
        bool Value { get; set; }
    }

    public interface IParameterModelInteger
    {
        int Value { get; }
    }

    public interface IParameterAppEventBool
    {
        bool Value { get; }
        event PropertyChangedEventHandler ValueChanged;
        void Trigger();
    }

    public class ExceptionData
    {
        public string Parameters { get; set; }
    }

    public static class Tools
    {
        public static IManikin CreateManikin(string clientName, object settings)
        {
            return new SimulatorServer();
        }
    }
}
