/*
 * Runs all manikin and MUSB work on one background thread. Public request methods wrap each
 * request in a TSCommand and queue it. The worker thread started in the constructor takes the
 * commands one at a time, in order, runs the matching handler, and reports the result through the
 * command's callback on that same thread. The worker creates the MUSBHandler, ManikinCom and
 * device map itself before it takes the first command, so handlers never see them unassigned.
 * Manikin setup refuses to run until a connect command has succeeded. To shut down, call complete
 * and then join; the worker drains the queue, releases the MUSB devices and exits.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using LaerdalSimulatorAPI;
using System.Collections.Generic;
using Common.Model.MusbModel;
using Common.Model.LleapModel;
using Common.Model.SimManModel;

namespace Common.Controller
{
    //This class uses a thream to execute all (Date sync) commands from the MusbHandlerand the LEAP communication.
    public class ThreadedManikinController
    {
        /// <summary>
        /// Keyed by MUSB device slot and filled by SetupDevices with four trackers and one pressure
        /// device. The same dictionary is passed to the MUSBHandler sync calls, so they read and
        /// write through these SimManDevice objects.
        /// </summary>
        private Dictionary<MusbDeviceId, SimManDevice> simManDevices;

        private MUSBHandler Musbh;
        private ManikinCom ManiCom;
        private string serverName;
        /// <summary>
        /// Cleared at the start of each manikin setup and set only after the required variables
        /// were found and every device was initialised; it is volatile because the worker thread
        /// writes it.
        /// </summary>
        private volatile bool isSetup;
        private Thread mainThread;
        /// <summary>
        /// Queue between callers and the worker thread. Once complete() has been called,
        /// BlockingCollection.Add throws InvalidOperationException, so no request can be queued
        /// after shutdown begins.
        /// </summary>
        private BlockingCollection<TSCommand> workItems = new BlockingCollection<TSCommand>();


        /// <summary>
        /// The thread starts at once, but Musbh and ManiCom exist only after it has run setUp. For
        /// a short time after construction, getMusbHandler can return null and setPauseCallBack can
        /// return false.
        /// </summary>
        public ThreadedManikinController(string server) 
        {
            serverName = server;
            ThreadStart ts = new ThreadStart(doWork);
            mainThread = new Thread(ts);
            mainThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread before the queue is read, so every handler finds these objects
        /// assigned.
        /// </summary>
        private void setUp()
        {
            Musbh = new MUSBHandler();
            ManiCom = new ManikinCom(serverName);
            simManDevices = new Dictionary<MusbDeviceId, SimManDevice>();
        }

        private void doUpdateHeartBeat(TSCommand cmd)
        {
            // tickHeartBeat returns false when the manikin is disconnected or the heartbeat
            // variable is not bound yet, and that value goes straight to the callback.
            bool status = ManiCom.tickHeartBeat();
            cmd.executeCallBack(status);
        }

        private void doCheckLaerdalTick(TSCommand cmd)
        {
            // getTick gives 0 until ReadUDVs has fetched the tick parameter, so "0" here can mean
            // setup has not run; the status is always true.
            int tickCount = ManiCom.getTick();
            cmd.executeCallBack(true, tickCount.ToString());
        }

        private void doSyncDeviceData(TSCommand cmd)
        {
            // MUSB data is read every time, but it is pushed to and pulled from the SimMan devices
            // only while the start app event reads true; the callback reports true either way.
            Musbh.readMusbDeviceData();
            if (ManiCom.IsStarted()) 
            {
                Musbh.updateSimManDeviceData(simManDevices);
                Musbh.updateFromSimManDevices(simManDevices);
            }
            cmd.executeCallBack(true);
        }

        private void doUpdateServerData(TSCommand cmd){
            bool status = ManiCom.Update();
            cmd.executeCallBack(status);
        }

        private void doCheckConnection(TSCommand cmd){
            // Null sender and args are fine because CheckManikinConnection does not use them and
            // only queries the manikin.
            bool status = ManiCom.CheckManikinConnection(null, null);
            cmd.executeCallBack(status);
        }

        private void doConnectManikin(TSCommand cmd){
            bool status = ManiCom.ConnectManikin(null);
            cmd.executeCallBack(status, status ? "Connected"  : "Not connected");
        }

        private void  doDisconnectAndClearManikin(TSCommand cmd){
            // ManikinCom unbinds its variables and events, disconnects and drops the manikin, so a
            // later connect command starts from a freshly created manikin.
            ManiCom.clearManikinData();
            Logger.Instance().info("Clearing and disconnection Manikin");
            cmd.executeCallBack(true);
        }

        private void doSendStatusString(TSCommand cmd){
            // SetAppStatusString does nothing until manikin setup has bound the status variable,
            // yet the callback still reports true.
            ManiCom.SetAppStatusString(cmd.data);
            cmd.executeCallBack(true);
        }

        private void doSendServerVersion(TSCommand cmd) {
            ManiCom.SetServerVersion(cmd.data);
            cmd.executeCallBack(true);
        }

        private void doPause(TSCommand cmd){
            // Acts on the pause app event bound during manikin setup, so it needs a completed
            // setupManikin.
            ManiCom.TriggerPause();
        }

        private void doStart(TSCommand cmd){
            ManiCom.TriggerStart();
        }

        /// <summary>
        /// Returns early with true when the devices are already set up. Otherwise it rescans for
        /// added or removed devices, reads them once and checks again, logging the device status as
        /// fatal when setup still fails.
        /// </summary>
        private void doSetupUsbDevices(TSCommand cmd)
        {
            string retstr = "Miniusb not correctly setup"; 
            bool status = Musbh.isMusbDevicesSetup();
            if (status){
                retstr = "MiniUsb devicves already setup";
                cmd.executeCallBack(status, retstr);
                return;
            }
            Musbh.CheckForNewOrRemovedDevices();
            Musbh.readMusbDeviceData();
            status = Musbh.isMusbDevicesSetup();
            if (!status)
            {
                Logger.Instance().fatal("Usb devices setup: " + Musbh.getMusbDeviceStatusString());
            }
            cmd.executeCallBack(status, "Usb devices setup successfull: " );
        }

        /// <summary>
        /// Needs a live connection. When a previous setup already found all variables, ReadUDVs and
        /// event binding are skipped and only the devices are initialised again. Any exception
        /// makes the callback report false with an exception message rather than reaching the
        /// worker loop.
        /// </summary>
        private void doSetupManikin(TSCommand cmd){
            if (!(ManiCom.IsConnected())){
                Logger.Instance().error("Manikin not connected when running setup.", 0, "doSetupManikin");
                cmd.executeCallBack(false);
                return;
            }
            isSetup = false;
            string retstr = "";
            bool connectedUdvs = ManiCom.IsAllUDVsConnected();
            try
            {
                // Creates the device objects first so InitSimManDevices has entries; a repeat
                // setup keeps the existing ones.
                SetupDevices();
                if (!connectedUdvs)
                {
                    connectedUdvs = ManiCom.ReadUDVs();
                    if (connectedUdvs)
                    {
                        // Binds the heartbeat, status and version variables and hooks the
                        // pause/start events only once every required variable is confirmed
                        // present.
                        ManiCom.getHeartBeatAndStatusUDV();
                        Logger.Instance().info("All UDVs are connected OK");
                    }
                    else
                    {
                        Logger.Instance().error("all UDVs are NOT connected", 0, "doSetupManikin");
                        retstr = "Not all UDVs connected";
                    }
                }
                if (connectedUdvs){
                    InitSimManDevices();
                    isSetup = true;
                    retstr = "Manikin setup ok!";
                    Logger.Instance().info("Done setup tracker server!");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().error("Error trying to connect devices and LLEAP", ex, 0, "doSetupManikin");
                retstr = "Exception during manikin setup!";
            }
            cmd.executeCallBack(isSetup, retstr);
        }

        /// <summary>
        /// Builds the map only when it is empty or forceSetup is true; it clears first so a forced
        /// rebuild cannot hit duplicate-key errors from Add. Slots OUTER, MIDDLE, INNER and SINGLE
        /// get trackers with prefixes t1, t2, t3 and t5, which select their variable names.
        /// </summary>
        private void SetupDevices(bool forceSetup = false)
        {
            if (simManDevices.Count == 0 | forceSetup)
            {
                simManDevices.Clear();
                simManDevices.Add(MusbDeviceId.OUTER, new SmTrackerDevice(ManiCom, LLEAPComConstants.SMT1Prefix));
                simManDevices.Add(MusbDeviceId.MIDDLE, new SmTrackerDevice(ManiCom, LLEAPComConstants.SMT2Prefix));
                simManDevices.Add(MusbDeviceId.INNER, new SmTrackerDevice(ManiCom, LLEAPComConstants.SMT3Prefix));
                simManDevices.Add(MusbDeviceId.SINGLE, new SmTrackerDevice(ManiCom, LLEAPComConstants.SMT5Prefix));
                simManDevices.Add(MusbDeviceId.PRESSURE, new SmPressureDevice(ManiCom));
            }
        }

        /// <summary>
        /// Hands the ManikinCom to every device; reached only after the required variables were
        /// found.
        /// </summary>
        private void InitSimManDevices()
        {
            foreach (KeyValuePair<MusbDeviceId, SimManDevice> smDevice in simManDevices)
            {
                smDevice.Value.Init(ManiCom);
            }
        }

        /// <summary>
        /// Each request method only queues a command and returns at once. The callback runs later
        /// on the worker thread, so a caller that needs its own thread must marshal back to it.
        /// </summary>
        public void connectManikin(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.ConnectManikin, cb, ""));
        }

        public void setupMimiUsbDevices(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.SetupMiniUsb, cb, ""));
        }

        public void setupManikin(Action<bool, string> cb) 
        {
            this.addAction(new TSCommand(CommandEnum.SetupManikin, cb, ""));
        }

        public void updateHeartBeat(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.UpdateHeartBeat, cb));
        }

        public void SyncDeviceData(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.SyncDeviceData, cb));
        }


        public void checkConnection(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.CheckConnection, cb));
        }

        public void checkLaerdalTick(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.CheckLaerdalTick, cb));
        }

        public void updateServerData(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.UpdateServerData, cb));
        }

        public void sendStatusString(Action<bool, string> cb, string data)
        {
            this.addAction(new TSCommand(CommandEnum.SendStatusString, cb, data));
        }

        public void sendServerVersion(Action<bool, string> cb, string version) {
            this.addAction(new TSCommand(CommandEnum.SendServerVersion, cb, version));
        }

        public void disconnectAndClear(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.DisconnectAndClearManikin, cb));
        }

        public void pause(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.Pause, cb));
        }

        public void start(Action<bool, string> cb)
        {
            this.addAction(new TSCommand(CommandEnum.Start, cb));
        }

        /// <summary>
        /// Commands run one at a time in the order they were added.
        /// </summary>
        public void addAction(TSCommand cmd)
        {
            workItems.Add(cmd);
        }

        /// <summary>
        /// Queries ManiCom directly on the calling thread instead of going through the queue.
        /// </summary>
        public bool isSimulationPaused()
        {
            return ManiCom.IsPaused();
        }

        /// <summary>
        /// Lets the worker finish the commands already queued; call join afterwards to wait for
        /// device release and thread exit.
        /// </summary>
        public void complete()
        {
            workItems.CompleteAdding();
        }

        public void join()
        {
            mainThread.Join();
        }

        public MUSBHandler getMusbHandler()
        {
            return this.Musbh;
        }

        /// <summary>
        /// Returns false before the worker has created ManikinCom. The handler is called with the
        /// new value whenever the manikin's pause app event changes.
        /// </summary>
        public bool setPauseCallBack(Action<bool>pauseCb)
        {
            if (ManiCom == null)
            {
                return false;
            }
            ManiCom.SimPauseEvent += new ManikinCom.SimPaused(pauseCb);
            return true;
        }

        public bool setStartCallBack(Action startCb)
        {
            if (ManiCom == null)
            {
                return false;
            }
            ManiCom.SimStartEvent += new ManikinCom.SimStarted(startCb);
            return true;
        }

        private void doWork()
        {
            setUp();
            Logger.Instance().info("Starting main thread");
            // Blocks while the queue is empty and ends only after complete() was called and every
            // queued command was taken.
            foreach(var item in workItems.GetConsumingEnumerable()){
                // A command that throws is logged, and the worker goes on with the next one.
                try
                {
                    // A command value without a case here is dropped without calling its callback.
                    switch(item.cmdEn){
                        case CommandEnum.ConnectManikin:
                            this.doConnectManikin(item);
                            break;
                        case CommandEnum.SetupManikin:
                            this.doSetupManikin(item);
                            break;
                        case CommandEnum.SetupMiniUsb:
                            this.doSetupUsbDevices(item);
                            break;
                        case CommandEnum.UpdateHeartBeat:
                            this.doUpdateHeartBeat(item); 
                            break;
                        case CommandEnum.CheckLaerdalTick:
                            this.doCheckLaerdalTick(item);
                            break;
                        case CommandEnum.SyncDeviceData:
                            this.doSyncDeviceData(item);
                            break;
                        case CommandEnum.Pause:
                            this.doPause(item);
                            break;
                        case CommandEnum.Start:
                            this.doStart(item);
                            break;
                        case CommandEnum.SendStatusString:
                            this.doSendStatusString(item);
                            break;
                        case CommandEnum.SendServerVersion:
                            this.doSendServerVersion(item);
                            break;
                        case CommandEnum.CheckConnection:
                            this.doCheckConnection(item);
                            break;
                        case CommandEnum.UpdateServerData:
                            this.doUpdateServerData(item);
                            break;
                        case CommandEnum.DisconnectAndClearManikin:
                            this.doDisconnectAndClearManikin(item);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance().error("Command " + item.cmdEn + " failed", ex, 0, "doWork");
                }
            }
            // Reached only after the queue is completed.
            Musbh.releaseDevices();
            Logger.Instance().info("Ending main thread");
        }

    }

    //Class used to create and execute a command.
    public class TSCommand
    {
        public CommandEnum cmdEn;
        public Action <bool, string> callBack;
        /// <summary>
        /// Text payload for the status string and server version commands; empty for the others.
        /// </summary>
        public string data;
        public TSCommand(CommandEnum ce, Action<bool, string> cb, string dataStr = "")
        {
            cmdEn = ce;
            callBack = cb;
            data = dataStr;
        }

        /// <summary>
        /// Does nothing when the command was created with a null callback, so commands can be
        /// queued without one.
        /// </summary>
        public void executeCallBack(bool res, string str="")
        {
            if (callBack != null)
            {
                this.callBack(res, str);
            }
        }
    }
}
