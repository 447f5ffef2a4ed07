/*
 * Connects an IManikin to a server chosen through a login dialog and keeps the link serviced with
 * two WinForms timers. Login shows the dialog in a loop, ConnectToServer connects and recreates
 * the timers, and CheckConnection then requires a non-empty client list or disconnects again. The
 * timers are shared state: processDataTimer pumps server data every 25 ms and checkConnectionTimer
 * polls the link each second. Disconnect stops both timers, so it relies on ConnectToServer having
 * created them first; ConnectionLost, passed to manikin.Connect, also stops them and tells the
 * user to reconnect.
 */
using System;
using System.Windows.Forms;
using Common.View;
using LaerdalSimulatorAPI;
using Common.Model;

namespace Common.Controller
{
    public class LoginController
    {
        protected IManikin manikin;
        private LoginModel loginModel;
        public LoginModel LoginModel
        {
            get { return loginModel; }
        }
        protected Timer processDataTimer;
        protected Timer checkConnectionTimer;
        protected LoginForm loginForm;

        public IManikin Manikin
        {
            get { return manikin; }
        }

        /// <summary>
        /// Initialize runs once here, before any Connect call made through this controller.
        /// </summary>
        public LoginController(IManikin manikin, LoginModel loginModel)
        {
            this.manikin = manikin;
            this.loginModel = loginModel;

            manikin.Initialize();
        }

        /// <summary>
        /// A null or empty client list counts as a failed check: the user is warned, the connection
        /// is torn down through Disconnect, and false is returned.
        /// </summary>
        private bool CheckConnection()
        {
            string[] serverIPs = manikin.GetClientList();
            if (serverIPs == null || serverIPs.Length == 0)
            {
                MessageBox.Show(Common.Properties.Resources.ObtainedConnectionButWrongServer,
                    Common.Properties.Resources.ProgramName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Disconnect();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reuses the address chosen at the last login; because &amp;&amp; short-circuits, the
        /// client-list check only runs after a successful connect.
        /// </summary>
        public bool Reconnect()
        {
            return ConnectToServer(loginModel.SelectedServerAddress) && CheckConnection();
        }

        
        /// <summary>
        /// Returns true only after a connect succeeded and the client list is non-empty; Cancel
        /// ends with false without connecting.
        /// </summary>
        public bool Login()
        {
            loginForm = new LoginForm(this);

            bool success = false;
            bool windowClosed = false;
            // The dialog is shown again after each failed connect and for any result other than OK
            // or Cancel, so the loop ends only on success or Cancel.
            while(!success && !windowClosed)
            {
                
                loginForm.ShowDialog();
		loginForm.BringToFront();
		loginForm.Focus();
                switch(loginForm.DialogResult)
                {
                case DialogResult.OK:

                    string server = loginModel.SelectedServerAddress;

                    // An empty address only triggers this warning; the connect attempt below still
                    // runs with it.
                    if (string.IsNullOrEmpty(server))
                    {
                        MessageBox.Show(Common.Properties.Resources.UnableToResolveIPAddress,
                            Common.Properties.Resources.ProgramName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    if (ConnectToServer(server))
                    {
                        success = true;
                    }
                    else
                    {
                        MessageBox.Show(Common.Properties.Resources.FailedToConnectToServer,
                            Common.Properties.Resources.ProgramName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    break;

                case DialogResult.Cancel:
                    windowClosed = true;
                    break;
                }
            }
            if (windowClosed)
            {
                return false;
            }
            
            // Connecting is not enough: the server must also report at least one client, otherwise
            // the connection is dropped and login fails.
            return CheckConnection();
        }
        
        public void Disconnect()
        {
            processDataTimer.Stop();
            checkConnectionTimer.Stop();

            manikin.StopDiscovery();
            manikin.Disconnect();
        }

        /// <summary>
        /// Handed to manikin.Connect as the lost-connection callback; when shutdown is true the
        /// message adds that the server shut down.
        /// </summary>
        private void ConnectionLost(bool shutdown)
        {
            processDataTimer.Stop();
            checkConnectionTimer.Stop();

            MessageBox.Show("The connection to the simulation engine was lost" + (shutdown ? " because the server shut down" : "") + ", please close the application and reconnect");
        }

        /// <summary>
        /// The wait dialog is closed on every exit path, and any exception from the connect or the
        /// timer setup is caught, reported with the server address and turned into false.
        /// </summary>
        public bool ConnectToServer(string server)
        {
            PleaseWaitDialog waitDialog = new PleaseWaitDialog();
            try
            {
                waitDialog.Message = Common.Properties.Resources.PleaseWaitWhileConnectingToManikin;
                waitDialog.Show();
                // Pumps pending window messages so the wait dialog is drawn before Connect is
                // called on this thread.
                Application.DoEvents();
                if (!manikin.Connect(server, ConnectionLost))
                {
                    waitDialog.Close();
                    return false;
                }
                // Timers from an earlier connect are stopped before being replaced, so a reconnect
                // does not leave old timers ticking alongside the new ones.
                if (processDataTimer != null)
                {
                    processDataTimer.Stop();
                }
                processDataTimer = new Timer();
                processDataTimer.Interval = 25; // process messages from the server every 25 milliseconds
                processDataTimer.Tick += ProcessDataTimer_Tick;
                processDataTimer.Start();

                if (checkConnectionTimer != null)
                {
                    checkConnectionTimer.Stop();
                }

                checkConnectionTimer = new Timer();
                checkConnectionTimer.Interval = 1000; // check the connection every second
                checkConnectionTimer.Tick += CheckConnection_Tick;
                checkConnectionTimer.Start();
           
                waitDialog.Close();
                return true;
            }
            catch (Exception)
            {
                waitDialog.Close();
                MessageBox.Show(string.Format(Common.Properties.Resources.UnableToConnectedToServer1, server), Common.Properties.Resources.ProgramName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }
        
        private void ProcessDataTimer_Tick(object sender, EventArgs e)
        {
            manikin.ProcessDataFromServer();
        }

        private void CheckConnection_Tick(object sender, EventArgs e)
        {
            // Disabled while the check runs so ticks cannot overlap; it is re-enabled only when
            // the check succeeds, so after a failed check polling stays stopped until
            // ConnectToServer creates a new timer.
            checkConnectionTimer.Enabled = false;
            if (manikin.CheckConnection())
            {
                checkConnectionTimer.Enabled = true;
            }
        }
    }
}
