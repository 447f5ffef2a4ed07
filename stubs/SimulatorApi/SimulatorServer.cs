// Stand-in for the simulator server, not the real one: a plain in-process server for one client.
// Its variables, the integer parameters and the app events come from a scenario text file, by
// default scenario.txt beside the program; the SIMULATOR_SCENARIO_FILE environment variable points
// at another one. Each line is "kind, name[, start value]" with kind string, double, bool (user
// defined variables), int (parameter) or event (app event); '#' starts a comment.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace LaerdalSimulatorAPI
{
    internal class SimulatorServer : IManikin
    {
        public const string ScenarioFileSetting = "SIMULATOR_SCENARIO_FILE";

        private bool connected;
        private List<IUserDefinedVariable> variables = new List<IUserDefinedVariable>();
        private List<IntegerParameter> integers = new List<IntegerParameter>();
        private List<AppEvent> events = new List<AppEvent>();

        private static string ScenarioFile()
        {
            return Environment.GetEnvironmentVariable(ScenarioFileSetting)
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scenario.txt");
        }

        public bool IsConnected
        {
            get { return CheckConnection(); }
        }

        /// <summary>
        /// Only a server on this machine can be reached, and only while its scenario file is there.
        /// </summary>
        public bool Connect(string serverName, Action<bool> disconnectHandler)
        {
            bool local = serverName == "localhost" || serverName == "127.0.0.1"
                || string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            connected = local && File.Exists(ScenarioFile());
            return connected;
        }

        /// <summary>
        /// Loads the scenario's variables, parameters and app events with their start values.
        /// </summary>
        public void Initialize()
        {
            variables.Clear();
            integers.Clear();
            events.Clear();
            foreach (string line in File.ReadAllLines(ScenarioFile()))
            {
                string[] parts = line.Split(',');
                if (line.TrimStart().StartsWith("#") || parts.Length < 2)
                {
                    continue;
                }
                string name = parts[1].Trim();
                string value = parts.Length > 2 ? parts[2].Trim() : "";
                switch (parts[0].Trim())
                {
                    case "string":
                        variables.Add(new StringVariable { Name = name, Value = value });
                        break;
                    case "double":
                        variables.Add(new DoubleVariable { Name = name, Value = value == "" ? 0 : double.Parse(value, CultureInfo.InvariantCulture) });
                        break;
                    case "bool":
                        variables.Add(new BoolVariable { Name = name, Value = value == "true" });
                        break;
                    case "int":
                        integers.Add(new IntegerParameter(name, value == "" ? 0 : int.Parse(value, CultureInfo.InvariantCulture)));
                        break;
                    case "event":
                        events.Add(new AppEvent(this, name, value == "true"));
                        break;
                    default:
                        throw new FormatException("Unknown kind in scenario line: " + line);
                }
            }
        }

        /// <summary>
        /// False once the scenario file is gone, as for a server that was shut down.
        /// </summary>
        public bool CheckConnection()
        {
            return connected && File.Exists(ScenarioFile());
        }

        public IEnumerable<IUserDefinedVariable> GetUserDefinedVariables()
        {
            return new List<IUserDefinedVariable>(variables);
        }

        /// <summary>
        /// Parameters and app events go back to their start values; pending changes are dropped.
        /// </summary>
        public void ResetParameters()
        {
            integers.ForEach(parameter => parameter.Value = parameter.StartValue);
            events.ForEach(appEvent => appEvent.Reset());
        }

        public IParameterModelInteger GetParameterModelInteger(string name)
        {
            return integers.Find(parameter => parameter.Name == name);
        }

        public IParameterAppEventBool GetParameterAppEventBool(string name)
        {
            return events.Find(appEvent => appEvent.Name == name);
        }

        /// <summary>
        /// One step of the simulation: "tick" advances by one, and the app events changed since the
        /// last step raise ValueChanged.
        /// </summary>
        public void ProcessDataFromServer()
        {
            IntegerParameter tick = integers.Find(parameter => parameter.Name == "tick");
            if (tick != null)
            {
                tick.Value++;
            }
            events.ForEach(appEvent => appEvent.DeliverPending());
        }

        /// <summary>
        /// The simulation is in one state at a time: the triggered event becomes true and the
        /// others false.
        /// </summary>
        internal void Trigger(AppEvent triggered)
        {
            events.ForEach(appEvent => appEvent.Set(appEvent == triggered));
        }

        /// <summary>
        /// An in-process server keeps no list of clients, so there is nothing to remove.
        /// </summary>
        public void RemoveClient()
        {
        }

        public void Disconnect()
        {
            connected = false;
        }

        private class StringVariable : IUserDefinedVariableString
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        private class DoubleVariable : IUserDefinedVariableDouble
        {
            public string Name { get; set; }
            public double Value { get; set; }
        }

        private class BoolVariable : IUserDefinedVariableBool
        {
            public string Name { get; set; }
            public bool Value { get; set; }
        }

        private class IntegerParameter : IParameterModelInteger
        {
            public readonly string Name;
            public readonly int StartValue;

            public IntegerParameter(string name, int startValue)
            {
                Name = name;
                StartValue = Value = startValue;
            }

            public int Value { get; set; }
        }

        internal class AppEvent : IParameterAppEventBool
        {
            public readonly string Name;
            private readonly SimulatorServer server;
            private readonly bool startValue;
            private volatile bool value;
            private bool pending;

            public AppEvent(SimulatorServer server, string name, bool startValue)
            {
                this.server = server;
                Name = name;
                this.startValue = value = startValue;
            }

            public bool Value
            {
                get { return value; }
            }

            public event PropertyChangedEventHandler ValueChanged;

            public void Trigger()
            {
                server.Trigger(this);
            }

            public void Set(bool newValue)
            {
                if (value != newValue)
                {
                    value = newValue;
                    pending = true;
                }
            }

            public void Reset()
            {
                value = startValue;
                pending = false;
            }

            public void DeliverPending()
            {
                if (pending)
                {
                    pending = false;
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, new PropertyChangedEventArgs("Value"));
                    }
                }
            }
        }
    }
}
