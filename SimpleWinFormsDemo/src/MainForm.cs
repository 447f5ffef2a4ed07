/*
 * Shows the state of a set of USB tracker devices and a manikin connection in a fixed dialog, and
 * drives a ThreadedManikinController through a timed setup chain. A one-shot SetupTimer runs USB
 * device setup, then the manikin connection, then the manikin setup. Each stage reports through a
 * callback that either moves to the next stage or restarts the timer. After setup succeeds, the
 * heartbeat and tick timers start and Pause and Reset are enabled. A lost connection or the Reset
 * button calls redoSetup, which returns to the start of the chain, while a 25 ms timer keeps
 * syncing device data and sending the status string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common.Controller;
using Common.View;
using Common.Model;
using Common.Model.LleapModel;
using System.Reflection;
using System.Collections.Generic;
using Common.Model.MusbModel;

namespace SimpleWinFormsDemo
{
    /// <summary>
    /// Class for a basic auto-generated windows form
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Static, so every MainForm instance shares it. It is flipped on each heartbeat result to
        /// make the label font alternate.
        /// </summary>
        private static Boolean newHeartBeatValue = false;
        /// <summary>
        /// The bold and regular fonts are created once per process and swapped onto lHeartbeat by
        /// heartBeatTickCallBack.
        /// </summary>
        private static Font bold = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        private static Font thin = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        
        /// <summary>
        /// Created and started in SetupTimers. Only stopTimers(true), called on close, stops it.
        /// </summary>
        private Timer parameterUpdateTimer;
        /// <summary>
        /// Drives the USB, connect and setup chain. It is stopped at each tick and restarted by
        /// whichever callback handles the step's result.
        /// </summary>
        private Timer SetupTimer;
        private LogView logView;
        private Version version;
        /// <summary>
        /// Every timer, button and callback in the form goes through this controller. It is built
        /// in the constructor from the server name.
        /// </summary>
        private ThreadedManikinController thmc;
        /// <summary>
        /// Device ids without an entry here get no label. The map is filled right after
        /// InitializeComponent.
        /// </summary>
        Dictionary<MusbDeviceId, System.Windows.Forms.Label> MusbStatusLabels = new Dictionary<MusbDeviceId, System.Windows.Forms.Label>();
        private int nrOfZeroes = 0;
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.Instance().info("Main window loaded");
        }
        /// <summary>
        /// Class constructor. Will initiate the form
        /// </summary>
        public MainForm(string serverName)
        {
            // The labels are created in InitializeComponent, so the device-to-label map can only
            // be filled after it.
            InitializeComponent();
            // Only these five device ids get a label; updateDeviceTexts skips any other id.
            MusbStatusLabels.Add(MusbDeviceId.OUTER, lStatusInfo1);
            MusbStatusLabels.Add(MusbDeviceId.MIDDLE, lStatusInfo2);
            MusbStatusLabels.Add(MusbDeviceId.INNER, lStatusInfo3);
            MusbStatusLabels.Add(MusbDeviceId.SINGLE, lStatusInfo4);
            MusbStatusLabels.Add(MusbDeviceId.PRESSURE, lStatusInfo5);

            // The entry assembly's version appears in the title bar. It is also sent to the server
            // each time setup succeeds.
            version = Assembly.GetEntryAssembly().GetName().Version;
            Text = "Tracker Server, version: " + version.ToString();

            //disable user input
            bnReset.Enabled = bnPause.Enabled = false;
            // The log window starts hidden and is handed to the Logger singleton. button1 toggles
            // its visibility.
            logView = new LogView();
            // Stays hidden until five '0' key presses reveal it in MainForm_keyPress.
            cbDisablePressureDevice.Visible = false;
            button1.Text = "Show Log";
            Logger.Instance().setLogWindow(logView);

            // The controller must exist before SetupTimers starts the parameter timer, because
            // that timer's ticks call into it.
            thmc = new ThreadedManikinController(serverName);

            //setup callbacks in constructor so that they remain while the form is active.
            this.KeyPreview = true;
            // Because KeyPreview is set, the form sees key presses before the focused control
            // does. The '0' count therefore works whatever control has focus.
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_keyPress);
            SetupTimers();
            // The first tick comes after the 1000 ms interval, and it starts the USB step of the
            // chain.
            SetupTimer.Start();
        }

        /// <summary>
        /// The count of '0' presses is never reset. After five, the pressure device checkbox stays
        /// visible and every later key press logs the message again.
        /// </summary>
        private void MainForm_keyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '0')
            {
                nrOfZeroes++;
            }
            if (nrOfZeroes >= 5)
            {
                cbDisablePressureDevice.Visible = true;
                Logger.Instance().info("Detected 5 presses of 0, showing pressure device check box");
            }
        }
        #region Init and setup

        /// <summary>
        /// The controller callbacks marshal their work through BeginInvoke, so they may be called
        /// from any thread while the controls are only touched on the UI thread.
        /// </summary>
        private void setupStatusCallBack(bool isSetup, string str)
        {
            this.BeginInvoke(new Action(() =>
            {

                // The last stage of the setup chain. On success the heartbeat and tick timers
                // start and the buttons are enabled. On failure the chain restarts from the USB
                // check one SetupTimer interval later.
                if (isSetup)
                {
                    //setup successfull
                    startTimers();
                    // The pause and start callbacks are registered again on each successful setup,
                    // including after every redoSetup.
                    ConnectEventVariables();
                    setManikinStatusText("Connected, all OK", false);
                    bnPause.Enabled = true;
                    bnReset.Enabled = true;
                    // The server is told the version only after setup completes, so every
                    // reconnect sends it again.
                    thmc.sendServerVersion(null, version.ToString());
                }
                else
                {
                    setManikinStatusText(str, true);
                    SetupTimer.Start();
                }
            }
            ));
        }
        private void connectStatusCallBack(bool isConn, string str)
        {
            this.BeginInvoke(new Action(() =>
            {
                // On connect, setup of the manikin is started, and its result arrives in
                // setupStatusCallBack. Otherwise connection is retried after one SetupTimer
                // interval.
                if (isConn)
                {
                    thmc.setupManikin(setupStatusCallBack);
                    setManikinStatusText("Connected, setting up", true);
                }
                else
                {
                    setManikinStatusText("Not Connected" , true);
                    SetupTimer.Start();
                }
            }
            ));
        }
        private void setupUsbCallBack(bool usbStatus, string str)
        {
            this.BeginInvoke(new Action(() =>
            {
                // Logs str followed by the boolean, for example a message ending in "True" or
                // "False".
                Logger.Instance().info(str + usbStatus);
                // Whatever the USB result, the setup timer is restarted, and the next tick checks
                // the devices again.
                SetupTimer.Start();
            }
            ));
        }
        /// <summary>
        /// SetupTimer acts as a one-shot. It is stopped here and restarted only by a callback, so
        /// at most one setup step is pending at a time. The order is USB devices first, then the
        /// manikin connection, then the manikin setup.
        /// </summary>
        private void SetupTimerCallBack(object sender, EventArgs e)
        {
            SetupTimer.Stop();

            // This check repeats on every SetupTimer tick until the handler reports the devices as
            // set up. Only then is a manikin connection attempted.
            if (!thmc.getMusbHandler().isMusbDevicesSetup()) 
            {
                thmc.setupMimiUsbDevices(setupUsbCallBack);
            }
            else
            {
                Logger.Instance().info("Usb devices setup successfull: True");
                thmc.connectManikin(connectStatusCallBack);
            }
        }
        /// <summary>
        /// Setup all the different timers needed
        /// </summary>
        private void SetupTimers()
        {
            // The parameter timer starts at once and runs at 25 ms, about 40 ticks per second. It
            // keeps running through resets and stops only on close.
            parameterUpdateTimer = new System.Windows.Forms.Timer();
            parameterUpdateTimer.Interval = 25;
            parameterUpdateTimer.Tick += new EventHandler(this.parameterUpdateTimer_Tick);
            parameterUpdateTimer.Start();

            // The USB retry timer is only enabled through the auto check box.
            timerUsbRetry.Interval = 5000;
            timerUsbRetry.Tick += new EventHandler(this.usbRetryTimer_Tick);

            // Heartbeat requests go out every 1000 ms. The timer starts only through startTimers
            // after a successful setup.
            timerHeartbeat.Interval = 1000;
            timerHeartbeat.Tick += new EventHandler(this.timerHeartbeat_Tick);

            // The tick and connection checks run every 5000 ms, and only after a successful setup.
            timerZalrevelTick.Interval = 5000;
            timerZalrevelTick.Tick += new EventHandler(this.timerZalrevelTick_Tick);

            SetupTimer = new System.Windows.Forms.Timer();
            // The 1000 ms interval is the pause before each retry of a failed setup step.
            SetupTimer.Interval = 1000;
            SetupTimer.Tick += new EventHandler(this.SetupTimerCallBack); 
        }
        /// <summary>
        /// Starts only the heartbeat and tick timers. The parameter timer has been running since
        /// the constructor.
        /// </summary>
        private void startTimers()
        {
            timerHeartbeat.Start();
            timerZalrevelTick.Start();
        }
        /// <summary>
        /// Without stopAll, the parameter and setup timers keep running, which redoSetup relies on.
        /// </summary>
        private void stopTimers(bool stopAll = false)
        {
            timerHeartbeat.Stop();
            timerZalrevelTick.Stop();
            if (stopAll)
            {
                parameterUpdateTimer.Stop();
                SetupTimer.Stop();
            }
        }

        /// <summary>
        /// Connect all the different event handling variables
        /// </summary>
        private void ConnectEventVariables()
        {
            // These callbacks are registered with the controller only once setup has succeeded.
            thmc.setPauseCallBack(pauseCallBack);
            thmc.setStartCallBack(startCallBack);

        }

        private void updateDeviceTexts() {

            // Only devices with an entry in MusbStatusLabels are shown. Other devices are skipped
            // without error.
            foreach (var dev in thmc.getMusbHandler().getDevices())
            {
                if (MusbStatusLabels.ContainsKey(dev.Id))
                {

                    // Ignored takes precedence over invalid when choosing the label colour.
                    if (dev.isIgnored())
                    {
                        MusbStatusLabels[dev.Id].ForeColor = Color.DarkSeaGreen;
                    }
                    else if (!dev.isValid())
                    {
                        MusbStatusLabels[dev.Id].ForeColor = Color.Red;
                    }
                    else
                    {
                        // DefaultForeColor is the static default of Control, not the colour the
                        // designer gave the label.
                        MusbStatusLabels[dev.Id].ForeColor = DefaultForeColor;
                    }
                    // The text is rewritten on every call, which happens on each 25 ms tick
                    // through statusUpdate.
                    MusbStatusLabels[dev.Id].Text = dev.deviceDataToString();

                } 
            }
        }
        #endregion

        #region Callbacks
      
        /// <summary>
        /// A WinForms timer ticks on the UI thread. BeginInvoke therefore queues the work to run
        /// after the current message instead of running it inside the tick.
        /// </summary>
        private void parameterUpdateTimer_Tick(object sender, EventArgs e)
        {

            // Each tick syncs data and sends the status string, including before the manikin is
            // connected.
            this.BeginInvoke(new Action(() =>
            {
                thmc.updateServerData(null);
                thmc.SyncDeviceData(null);

                // The status string is sent and the labels refreshed on every tick, whatever the
                // manikin's setup state.
                statusUpdate();
            }
            ));
        }

        private void setManikinStatusText(String text, bool useRed)
        {
            ManikinStatusText.ForeColor = useRed ? Color.Red : DefaultForeColor;
            ManikinStatusText.Text = text;
        }
        private void setMainStatusText(String text, bool useRed)
        {
            lSDKAppStatus.ForeColor = useRed ? Color.Red : DefaultForeColor;
            lSDKAppStatus.Text = text;
        }
        /// <summary>
        /// Always returns false, and parameterUpdateTimer_Tick discards the result.
        /// </summary>
        private bool statusUpdate()
        {
            String status = thmc.getMusbHandler().getMusbDeviceStatusString();
            setMainStatusText(status, false);
            // The same string shown on lSDKAppStatus is sent to the server, about 40 times a
            // second.
            thmc.sendStatusString(null, status);
            
            updateDeviceTexts();
            return false;
        }
        #endregion
        #region Closedown
        /// <summary>
        /// All timers stop first so that no tick calls into the controller while it is being
        /// disconnected and completed.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            stopTimers(true);
            thmc.disconnectAndClear(null);

            thmc.complete();
            thmc.join();

            base.OnClosing(e);

            // The log window is closed last, after the base handling, and gets the same event
            // args.
            logView.doClose(e);
        }

        #endregion

        #region pause functions

        /// <summary>
        /// The controller calls this through the callback registered in ConnectEventVariables,
        /// possibly off the UI thread. That is why the button text is set through BeginInvoke.
        /// </summary>
        private void pauseCallBack(bool paused)
        {
            this.BeginInvoke(new Action(() =>
            {
                if (paused)
                    bnPause.Text = "Resume session";
                else
                    bnPause.Text = "Pause session";
            }));
        }
        private void startCallBack()
        {
        }
        #endregion



        #region button callbacks
        private void pauseButton_Click(object sender, EventArgs e)
        {
            // The action depends on the controller's pause state, not on the button text. The text
            // changes later, when pauseCallBack fires.
            if (thmc.isSimulationPaused())
            {
                thmc.start(null);
            }
            else
            {
                thmc.pause(null);
            }
        }

        private void bnReset_Click(object sender, EventArgs e)
        {
            Logger.Instance().info("Reset button pressed. Restarting setup");
            redoSetup();
        }
        #endregion

        /// <summary>
        /// Rescans every 5000 ms, and only while AutoCheckBox is checked.
        /// </summary>
        private void usbRetryTimer_Tick(object sender, EventArgs e)
        {
            thmc.getMusbHandler().CheckForNewOrRemovedDevices();
        }

        /// <summary>
        /// A false result turns the label red. The static flag alternates bold and thin on each
        /// result so the label visibly blinks while heartbeats arrive.
        /// </summary>
        private void heartBeatTickCallBack(bool res, string str)
        {
            BeginInvoke(new Action(() =>
            {
                if(!res)
                {
                    lHeartbeat.ForeColor = Color.Red;
                }
                else
                {
                    lHeartbeat.ForeColor = DefaultForeColor;
                }
                // Example: on the first result the flag is false, so the label is thin and the
                // flag becomes true. The second result makes it bold, the third thin, and so on.
                if (newHeartBeatValue)
                {
                    lHeartbeat.Font = bold;
                }
                else
                {
                    lHeartbeat.Font = thin;
                }
                newHeartBeatValue = !newHeartBeatValue;
            }));
        }

        private void timerHeartbeat_Tick(object sender, EventArgs e)
        {
            thmc.updateHeartBeat(heartBeatTickCallBack);
        }

        /// <summary>
        /// Runs on the UI thread so it can be called from checkConnectionCallBack on any thread.
        /// Only the heartbeat and tick timers stop. Restarting SetupTimer reruns the full USB,
        /// connect and setup chain.
        /// </summary>
        private void redoSetup()
        {

            this.BeginInvoke(new Action(() =>
            {
                bnPause.Enabled = false;
                bnReset.Enabled = false;
                stopTimers(false);
                thmc.disconnectAndClear(null);
                SetupTimer.Start();
            }));
        }

        /// <summary>
        /// A true result does nothing. Only a lost connection restarts setup.
        /// </summary>
        private void checkConnectionCallBack(bool isCon, string str)
        {
            if (!isCon)
            {
                // Logged as an error before redoSetup posts the restart to the UI thread.
                Logger.Instance().error("Connection lost to manikn. Restarting setup. Message: " + str, 0, "checkConnectionCallBack");
                redoSetup();
            }
        }

        private void updateZalrevelTick(bool ok, string str)
        {
            // The label shows str whatever the value of ok.
            this.BeginInvoke(new Action(() =>{
                lZalrevelTick.Text = str;
            }));
        }
        /// <summary>
        /// Every 5000 ms. A lost connection reported here triggers a full redoSetup.
        /// </summary>
        private void timerZalrevelTick_Tick(object sender, EventArgs e)
        {
            // Both checks are started on each tick. Their results come back through separate
            // callbacks.
            thmc.checkLaerdalTick(updateZalrevelTick);
            thmc.checkConnection(checkConnectionCallBack);
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box starts the 5000 ms rescan timer and unchecking it stops it.
            timerUsbRetry.Enabled = AutoCheckBox.Checked;
        }

        private void ChecDevicesBtn_Click(object sender, EventArgs e)
        {
            thmc.getMusbHandler().CheckForNewOrRemovedDevices();
        }

        /// <summary>
        /// Unchecking rescans for devices so the pressure device can be found again. Checking calls
        /// dropConnectionBox.
        /// </summary>
        private void cbDisablePressureDevice_CheckedChanged(object sender, EventArgs e)
        {
            Boolean val = cbDisablePressureDevice.Checked;
            // The ignore flag is set before the rescan or the drop, so both steps see the new
            // setting.
            thmc.getMusbHandler().setIgnoreConnectionDevice(val);
            if (val == false)
            {
                thmc.getMusbHandler().CheckForNewOrRemovedDevices();
            }
            if (val == true)
            {
                thmc.getMusbHandler().dropConnectionBox();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The button text follows the log window's state. The constructor replaces the
            // designer's "Log" text with "Show Log" to match the hidden start.
            if (logView.IsVisible)
            {
                logView.Hide();
                button1.Text = "Show Log";
            }
            else
            {
                logView.Show();
                button1.Text = "Hide Log";
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bnPause;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lStatusInfo1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lStatusInfo2;
        private System.Windows.Forms.Label lStatusInfo3;
        private System.Windows.Forms.Label lStatusInfo4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lStatusInfo5;
        private System.Windows.Forms.Button bnReset;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lSDKAppStatus;
        private System.Windows.Forms.Timer timerUsbRetry;
        private System.Windows.Forms.Timer timerHeartbeat;
        private System.Windows.Forms.Label lHeartbeat;
        private System.Windows.Forms.Timer timerZalrevelTick;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lZalrevelTick;
        private System.Windows.Forms.CheckBox cbDisablePressureDevice;
        private System.Windows.Forms.Label ManikinStatusLabel;
        private System.Windows.Forms.Label ManikinStatusText;
        private System.Windows.Forms.CheckBox AutoCheckBox;
        private System.Windows.Forms.Button ChecDevicesBtn;
        private System.Windows.Forms.Button button1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the three timers created with it in
            // InitializeComponent. parameterUpdateTimer and SetupTimer are not created with this
            // container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control. The constructor builds the device-to-label map only
        /// after this runs, and it overrides some texts set here, such as button1's.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bnPause = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lStatusInfo1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lStatusInfo2 = new System.Windows.Forms.Label();
            this.lStatusInfo3 = new System.Windows.Forms.Label();
            this.lStatusInfo4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lStatusInfo5 = new System.Windows.Forms.Label();
            this.bnReset = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.lSDKAppStatus = new System.Windows.Forms.Label();
            this.timerUsbRetry = new System.Windows.Forms.Timer(this.components);
            this.timerHeartbeat = new System.Windows.Forms.Timer(this.components);
            this.lHeartbeat = new System.Windows.Forms.Label();
            this.timerZalrevelTick = new System.Windows.Forms.Timer(this.components);
            this.label8 = new System.Windows.Forms.Label();
            this.lZalrevelTick = new System.Windows.Forms.Label();
            this.cbDisablePressureDevice = new System.Windows.Forms.CheckBox();
            this.ManikinStatusLabel = new System.Windows.Forms.Label();
            this.ManikinStatusText = new System.Windows.Forms.Label();
            this.AutoCheckBox = new System.Windows.Forms.CheckBox();
            this.ChecDevicesBtn = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bnPause
            // 
            this.bnPause.Location = new System.Drawing.Point(15, 215);
            this.bnPause.Name = "bnPause";
            this.bnPause.Size = new System.Drawing.Size(120, 30);
            this.bnPause.TabIndex = 11;
            this.bnPause.Text = "Pause scenario";
            this.bnPause.UseVisualStyleBackColor = true;
            this.bnPause.Click += new System.EventHandler(this.pauseButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(175, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Outer tracker: ";
            // 
            // lStatusInfo1
            // 
            this.lStatusInfo1.AutoSize = true;
            this.lStatusInfo1.Location = new System.Drawing.Point(94, 47);
            this.lStatusInfo1.Name = "lStatusInfo1";
            this.lStatusInfo1.Size = new System.Drawing.Size(16, 13);
            this.lStatusInfo1.TabIndex = 13;
            this.lStatusInfo1.Text = "...";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Middle tracker: ";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 92);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Inner tracker: ";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 115);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Single tracker: ";
            // 
            // lStatusInfo2
            // 
            this.lStatusInfo2.AutoSize = true;
            this.lStatusInfo2.Location = new System.Drawing.Point(94, 69);
            this.lStatusInfo2.Name = "lStatusInfo2";
            this.lStatusInfo2.Size = new System.Drawing.Size(16, 13);
            this.lStatusInfo2.TabIndex = 13;
            this.lStatusInfo2.Text = "...";
            // 
            // lStatusInfo3
            // 
            this.lStatusInfo3.AutoSize = true;
            this.lStatusInfo3.Location = new System.Drawing.Point(94, 92);
            this.lStatusInfo3.Name = "lStatusInfo3";
            this.lStatusInfo3.Size = new System.Drawing.Size(16, 13);
            this.lStatusInfo3.TabIndex = 13;
            this.lStatusInfo3.Text = "...";
            // 
            // lStatusInfo4
            // 
            this.lStatusInfo4.AutoSize = true;
            this.lStatusInfo4.Location = new System.Drawing.Point(94, 115);
            this.lStatusInfo4.Name = "lStatusInfo4";
            this.lStatusInfo4.Size = new System.Drawing.Size(16, 13);
            this.lStatusInfo4.TabIndex = 13;
            this.lStatusInfo4.Text = "...";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 148);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(89, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Pressure device: ";
            // 
            // lStatusInfo5
            // 
            this.lStatusInfo5.AutoSize = true;
            this.lStatusInfo5.Location = new System.Drawing.Point(107, 148);
            this.lStatusInfo5.Name = "lStatusInfo5";
            this.lStatusInfo5.Size = new System.Drawing.Size(16, 13);
            this.lStatusInfo5.TabIndex = 13;
            this.lStatusInfo5.Text = "...";
            // 
            // bnReset
            // 
            this.bnReset.Location = new System.Drawing.Point(351, 215);
            this.bnReset.Name = "bnReset";
            this.bnReset.Size = new System.Drawing.Size(120, 30);
            this.bnReset.TabIndex = 11;
            this.bnReset.Text = "Reset";
            this.bnReset.UseVisualStyleBackColor = true;
            this.bnReset.Click += new System.EventHandler(this.bnReset_Click);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(0, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 23);
            this.label7.TabIndex = 19;
            // 
            // lSDKAppStatus
            // 
            this.lSDKAppStatus.AutoSize = true;
            this.lSDKAppStatus.Location = new System.Drawing.Point(297, 175);
            this.lSDKAppStatus.Name = "lSDKAppStatus";
            this.lSDKAppStatus.Size = new System.Drawing.Size(16, 13);
            this.lSDKAppStatus.TabIndex = 13;
            this.lSDKAppStatus.Text = "...";
            // 
            // lHeartbeat
            // 
            this.lHeartbeat.AutoSize = true;
            this.lHeartbeat.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lHeartbeat.Location = new System.Drawing.Point(351, 9);
            this.lHeartbeat.Name = "lHeartbeat";
            this.lHeartbeat.Size = new System.Drawing.Size(54, 13);
            this.lHeartbeat.TabIndex = 15;
            this.lHeartbeat.Text = "Heartbeat";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(12, 9);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(68, 13);
            this.label8.TabIndex = 16;
            this.label8.Text = "Zalrevel tick: ";
            // 
            // lZalrevelTick
            // 
            this.lZalrevelTick.AutoSize = true;
            this.lZalrevelTick.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lZalrevelTick.Location = new System.Drawing.Point(86, 9);
            this.lZalrevelTick.Name = "lZalrevelTick";
            this.lZalrevelTick.Size = new System.Drawing.Size(16, 13);
            this.lZalrevelTick.TabIndex = 17;
            this.lZalrevelTick.Text = "...";
            // 
            // cbDisablePressureDevice
            // 
            this.cbDisablePressureDevice.AutoSize = true;
            this.cbDisablePressureDevice.Location = new System.Drawing.Point(15, 171);
            this.cbDisablePressureDevice.Name = "cbDisablePressureDevice";
            this.cbDisablePressureDevice.Size = new System.Drawing.Size(139, 17);
            this.cbDisablePressureDevice.TabIndex = 18;
            this.cbDisablePressureDevice.Text = "Disable pressure device";
            this.cbDisablePressureDevice.UseVisualStyleBackColor = true;
            this.cbDisablePressureDevice.CheckedChanged += new System.EventHandler(this.cbDisablePressureDevice_CheckedChanged);
            // 
            // ManikinStatusLabel
            // 
            this.ManikinStatusLabel.AutoSize = true;
            this.ManikinStatusLabel.Location = new System.Drawing.Point(297, 148);
            this.ManikinStatusLabel.Name = "ManikinStatusLabel";
            this.ManikinStatusLabel.Size = new System.Drawing.Size(50, 13);
            this.ManikinStatusLabel.TabIndex = 20;
            this.ManikinStatusLabel.Text = "Manikin: ";
            // 
            // ManikinStatusText
            // 
            this.ManikinStatusText.AutoSize = true;
            this.ManikinStatusText.Location = new System.Drawing.Point(342, 148);
            this.ManikinStatusText.Name = "ManikinStatusText";
            this.ManikinStatusText.Size = new System.Drawing.Size(16, 13);
            this.ManikinStatusText.TabIndex = 21;
            this.ManikinStatusText.Text = "...";
            // 
            // AutoCheckBox
            // 
            this.AutoCheckBox.AutoSize = true;
            this.AutoCheckBox.Location = new System.Drawing.Point(178, 251);
            this.AutoCheckBox.Name = "AutoCheckBox";
            this.AutoCheckBox.Size = new System.Drawing.Size(121, 17);
            this.AutoCheckBox.TabIndex = 22;
            this.AutoCheckBox.Text = "Auto check devices";
            this.AutoCheckBox.UseVisualStyleBackColor = true;
            this.AutoCheckBox.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // ChecDevicesBtn
            // 
            this.ChecDevicesBtn.Location = new System.Drawing.Point(184, 215);
            this.ChecDevicesBtn.Name = "ChecDevicesBtn";
            this.ChecDevicesBtn.Size = new System.Drawing.Size(120, 30);
            this.ChecDevicesBtn.TabIndex = 23;
            this.ChecDevicesBtn.Text = "Check devices";
            this.ChecDevicesBtn.UseVisualStyleBackColor = true;
            this.ChecDevicesBtn.Click += new System.EventHandler(this.ChecDevicesBtn_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(351, 251);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 23);
            this.button1.TabIndex = 24;
            this.button1.Text = "Log";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(485, 280);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.ChecDevicesBtn);
            this.Controls.Add(this.AutoCheckBox);
            this.Controls.Add(this.ManikinStatusText);
            this.Controls.Add(this.ManikinStatusLabel);
            this.Controls.Add(this.cbDisablePressureDevice);
            this.Controls.Add(this.lZalrevelTick);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.lHeartbeat);
            this.Controls.Add(this.lSDKAppStatus);
            this.Controls.Add(this.lStatusInfo5);
            this.Controls.Add(this.lStatusInfo4);
            this.Controls.Add(this.lStatusInfo3);
            this.Controls.Add(this.lStatusInfo2);
            this.Controls.Add(this.lStatusInfo1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bnReset);
            this.Controls.Add(this.bnPause);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
