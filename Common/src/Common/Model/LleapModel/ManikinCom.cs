/*
 * Manages one manikin connection through LaerdalSimulatorAPI. It creates and connects the manikin,
 * checks that every variable named by LLEAPComConstants exists, binds the heartbeat, status and
 * server-version string variables and the pause/start app events, and forwards changes of those
 * events to its own SimPauseEvent and SimStartEvent subscribers. The expected order is
 * ConnectManikin, then ReadUDVs, then getHeartBeatAndStatusUDV. clearManikinData undoes all of it.
 * Several queries check IsConnected first and answer false or zero when disconnected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LaerdalSimulatorAPI;
using System.ComponentModel;

namespace Common.Model.LleapModel
{
    public class ManikinCom
    {
        private IManikin manikin;
        private string ManikinServerName;
        private bool AllUDVsConnected;
        /// <summary>
        /// Flipped on every successful tickHeartBeat; it starts false, so the first tick writes
        /// "true".
        /// </summary>
        private volatile bool heartBeatValue;

        private IUserDefinedVariableString SDKAppStatusUDV;
        private IUserDefinedVariableString SDKAppHeartbeat;
        private IUserDefinedVariableString SDKAppServerVersion;
        private IParameterModelInteger LaerdalTick;
        /// <summary>
        /// Bound by getHeartBeatAndStatusUDV; null before that and after clearManikinData.
        /// </summary>
        private IParameterAppEventBool pauseEvent, startEvent;


        //Sim keeps pause/start
        public delegate void SimPaused(bool pause);

        public delegate void SimStarted();

        /// <summary>
        /// Raised with the new value when the pause app event changes; SimStartEvent is raised
        /// without arguments when the start event changes.
        /// </summary>
        public event SimPaused SimPauseEvent;

        public event SimStarted SimStartEvent;

        public ManikinCom(string serverName)
        {
            ManikinServerName = serverName;
        }

        /// <summary>
        /// Hooked to the pause event's ValueChanged and passes the event's current value on to
        /// subscribers.
        /// </summary>
        void sendPauseEvent(Object sender, PropertyChangedEventArgs e)
        {
            SimPauseEvent(pauseEvent.Value);
        }

        void sendStartEvent(Object sender, PropertyChangedEventArgs e)
        {
            SimStartEvent();
        }

        public bool CheckManikinConnection(object sender, EventArgs e)
        {
            bool status = manikin.CheckConnection();
            Logger.Instance().info("Checking manikin connection. Status: " + status.ToString());
            return status;
        }

        /// <summary>
        /// Unbinds everything before disconnecting. The manikin is set to null only after
        /// Disconnect, because Disconnect first checks the connection through it. Resetting
        /// AllUDVsConnected makes the next setup read the variables again.
        /// </summary>
        public void clearManikinData()
        {
            SDKAppStatusUDV = null;
            SDKAppHeartbeat = null;
            LaerdalTick = null;
            pauseEvent = null;
            startEvent = null;
            AllUDVsConnected = false;
            SDKAppServerVersion = null;
            Disconnect();
            manikin = null;
        }

        /// <summary>
        /// Builds a new manikin and connects it to the server name given at construction. Returns
        /// false when creation throws or yields null, or when Connect fails or throws
        /// FileNotFoundException; other exceptions from Connect propagate. Initialize runs only
        /// after a successful connect.
        /// </summary>
        public bool ConnectManikin(Action<bool> disconnectHandler)
        {
            try
            {
                manikin = Tools.CreateManikin(null, null);
            }
            catch (Exception ex)
            {
                Logger.Instance().error("Exception in CreateManikin: ", ex, 0, "ConnectManikin");
                return false;
            }

            if (manikin == null)
            {
                Logger.Instance().error("Unable to create the manikin!", 0, "ConnectManikin");
                return false;
            }

            try
            {
                if (!manikin.Connect(ManikinServerName, disconnectHandler))
                {
                    Logger.Instance().error("Created manikin, unable to connect to manikin server " + ManikinServerName + ".", 0, "ConnectManikin");
                    AllUDVsConnected = false;
                    return false;
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                Logger.Instance().error("Exception in ConnectManikin: ", ex, 0, "ConnectManikin");
                return false;
            }

            Logger.Instance().info("Successfully created manikin and connected to " + ManikinServerName);
            manikin.Initialize();
            return true;
        }

        public void printUDV() {
            if (HasUDV(LLEAPComConstants.t1InsertDepthName())) {
                GetUDVString(LLEAPComConstants.t1InsertDepthName());
            }
        }

        public bool IsAllUDVsConnected()
        {
            return AllUDVsConnected;
        }

        /// <summary>
        /// Resets parameters before fetching the tick parameter and checking the variables.
        /// AllUDVsConnected keeps this result until the next read or clearManikinData.
        /// </summary>
        public bool ReadUDVs()
        {
            manikin.ResetParameters();
            LaerdalTick = GetTickParam();
            AllUDVsConnected = CheckForAllNeededUDVs();
            return AllUDVsConnected;
        }

        public void getHeartBeatAndStatusUDV()
        {
            // A variable that is not found comes back null, and the matching setter then does
            // nothing.
            SDKAppHeartbeat = GetUDVString(LLEAPComConstants.HeartBeatUDVName);
            SDKAppStatusUDV = GetUDVString(LLEAPComConstants.AppStatusUDVName);
            SDKAppServerVersion = GetUDVString(LLEAPComConstants.TrackerServerVersion);
            //ManikinEvents
            pauseEvent = GetAppEventBool(LLEAPComConstants.PauseSimulationAppEventName);
            startEvent = GetAppEventBool(LLEAPComConstants.StartSimulationAppEventName);
            // Subscribes only to events that were found, so forwarding starts only after this
            // call.
            if (pauseEvent != null)
            {
                pauseEvent.ValueChanged += sendPauseEvent;
            }

            if (startEvent != null)
            {
                startEvent.ValueChanged += sendStartEvent;
            }

        }

        /// <summary>
        /// Lists the manikin's variables once and ANDs the check for each required name. One
        /// missing name makes the result false, but every name is still checked and logged; a
        /// failed listing returns false.
        /// </summary>
        private bool CheckForAllNeededUDVs(){
            bool allConnected = true;
            List<IUserDefinedVariable> udvs = getManikinUDVS();
            if (udvs == null)
            {
                return false;
            }
            List<string> udvNames = LLEAPComConstants.getRequiredUdvNames();
            foreach (var name in udvNames){
                allConnected &= HasUdv(udvs, name);
            }
            return allConnected;
        }

        /// <summary>
        /// Returns null when the API call throws; otherwise copies the sequence into a list so it
        /// can be searched with Exists and Find.
        /// </summary>
        private List<IUserDefinedVariable> getManikinUDVS()
        {
            IEnumerable<IUserDefinedVariable> udvs = null;
            try
            {
                udvs = manikin.GetUserDefinedVariables();
            }
            catch (Exception ex)
            {
                Logger.Instance().error("get user defined variables returned NULL!", ex, 0, "getManikinUDVS"); 
                return null;
            }
            return new List<IUserDefinedVariable>(udvs);
        }

        public bool HasUDV(string name)
        {
            List<IUserDefinedVariable> udvs = getManikinUDVS();
            if (udvs == null)
            {
                return false;
            }
            return HasUdv(udvs, name);
        }

        private bool HasUdv(List<IUserDefinedVariable> udvs, string name)
        {
            // Names must match exactly, including case.
            bool hasUdv = udvs.Exists(udv => udv.Name == name);

            Logger.Instance().info("existance of UDV " + name + " is: " + hasUdv.ToString());
            return hasUdv;
        }

        public IUserDefinedVariableString GetUDVString(string name)
        {
            List<IUserDefinedVariable> udvs = getManikinUDVS();
            if (udvs == null)
            {
                Logger.Instance().error("Could not get the UDV named " + name, 0, "GetUDVString");
                return null;
            }
            // Find returns null when no variable has this name.
            return (IUserDefinedVariableString)udvs.Find(udv => udv.Name == name);
        }

        public IParameterModelInteger GetTickParam()
        {
            return manikin.GetParameterModelInteger("tick");
        }

        //ManikinEvents
        public IParameterAppEventBool GetPauseEvent()
        {
            return pauseEvent;
        }

        public IParameterAppEventBool GetStartEvent()
        {
            return startEvent;
        }

        public int getTick()
        {
            if (LaerdalTick != null)
            {
                return LaerdalTick.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Fails when disconnected or before the heartbeat variable is bound. Otherwise it flips
        /// the stored flag and writes the matching text: a flag going from false to true writes
        /// "true", and the next call writes "false".
        /// </summary>
        public bool tickHeartBeat()
        {
            if (!IsConnected())
            {
                return false;
            }

            if (SDKAppHeartbeat == null)
            {
                Logger.Instance().error("SDKAppHeartBeat is null", 0, "tickHeartBeat");
                return false;
            }

            heartBeatValue = !heartBeatValue;
            if (heartBeatValue)
            {
                SDKAppHeartbeat.Value = LLEAPComConstants.TRUESTR;
            }
            else
            {
                SDKAppHeartbeat.Value = LLEAPComConstants.FALSESTR;
            }
            bool.Parse(SDKAppHeartbeat.Value);
            return true;
        }

        public IParameterAppEventBool GetAppEventBool(string name)
        {
            return manikin.GetParameterAppEventBool(name);
        }

        public bool Update()
        {
            if (!IsConnected())
            {
                return false;
            }
            // Pulls pending server data into the manikin's parameters, and only while connected.
            manikin.ProcessDataFromServer();
            return true;
        }

        public IManikin GetManikin()
        {
            return manikin;
        }

        public bool IsConnected()
        {
            // A null manikin, before connect or after clear, counts as disconnected without
            // calling the API.
            if (manikin == null)
            {
                return false;
            }
            return manikin.CheckConnection();
        }

        //ManikinEvents
        public bool IsStarted()
        {
            // False while disconnected or before the event is bound; otherwise the event's current
            // value. IsPaused below follows the same rule.
            if (!IsConnected() || startEvent == null)
            {
                return false;
            }
            return startEvent.Value;
        }

        public bool  IsPaused()
        {
            if (!IsConnected() || pauseEvent == null)
            {
                return false;
            }
            return pauseEvent.Value;
        }

        public void TriggerStart()
        {
            // Needs the start event bound by getHeartBeatAndStatusUDV; TriggerPause likewise needs
            // the pause event.
            startEvent.Trigger();
        }

        public void TriggerPause()
        {
            pauseEvent.Trigger();
        }

        public void addStartEventListener(PropertyChangedEventHandler eh)
        {
            GetStartEvent().ValueChanged += eh;
        }

        public void addPauseEventListener(PropertyChangedEventHandler eh)
        {
            GetPauseEvent().ValueChanged += eh;
        }

        public void ResetParameters() {
            manikin.ResetParameters();
        }

        public void SetAppStatusString(string status) {
            // The status and version setters skip silently until getHeartBeatAndStatusUDV has
            // bound their variables.
            if (SDKAppStatusUDV != null)
            {
                SDKAppStatusUDV.Value = status;
            }
        }

        public void SetServerVersion(string version) {
            if (SDKAppServerVersion != null)
            {
                Logger.Instance().info("Sending tracker server version " + version);
                SDKAppServerVersion.Value = version;
            }
        }

        /// <summary>
        /// Does nothing when not connected; otherwise it removes this client, waits 1.5 seconds and
        /// then disconnects.
        /// </summary>
        public void Disconnect()
        {
            if (!IsConnected())
            {
                return;
            }
            manikin.RemoveClient();
            Thread.Sleep(1500);
            manikin.Disconnect();
        }
    }
}
