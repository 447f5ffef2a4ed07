/*
 * Shows log entries in a window the user cannot close, keeping the newest 500 in a list bound to
 * the ListView. addLog appends an entry, drops the oldest past the cap and can scroll to the end,
 * which a button toggles. The combo box reads and sets the Logger's level by index. OnClosing
 * refuses every close until doClose sets the flag.
 */
using System;
using System.Linq;
using System.Windows;
using Common.Model.LleapModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls;
using System.ComponentModel;

namespace Common.View
{
    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : Window
    {

        private BindingList<LogEntry> logs = new BindingList<LogEntry>();

        /// <summary>
        /// Upper bound on kept entries; each time an add brings the count to 501, addLog removes
        /// the first entry, so the list never stays above 500.
        /// </summary>
        private int maxCapacity = 500;

        private bool scrolling = true;

        private bool closeRequested = false;

        [DllImport("user32.dll", SetLastError = true)]

        private static extern int GetWindowLong(System.IntPtr hwnd,int nIndex);

        [DllImport("user32.dll")]

        private static extern int SetWindowLong(System.IntPtr hwnd,int nIndex,int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        public LogView()
        {
            InitializeComponent();
            this.logView.ItemsSource = this.logs;
            // The index is the level's enum value, so the combo items must follow the same order
            // as the cases in LogLvlCombo_SelectionChanged.
            this.LogLvlCombo.SelectedIndex = (int)Logger.Instance().getLogLevel();
            this.Loaded+=new RoutedEventHandler(window_Loaded);
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            // Cancelled unless doClose asked for it, so the user cannot close the window.
            e.Cancel = !closeRequested;
        }

        void window_Loaded(object sender, RoutedEventArgs e) 
        {
            // The native handle is only available once the window has been shown, which is why
            // this runs on Loaded rather than in the constructor; clearing WS_SYSMENU removes the
            // system menu and its title-bar close button.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            var windowStyle = GetWindowLong(hWnd, GWL_STYLE);
            SetWindowLong(hWnd, GWL_STYLE, windowStyle & ~WS_SYSMENU);
        }

        public void doClose(CancelEventArgs e) 
        {
            closeRequested = true;
            Close();
        }

        public void addLog(LogEntry le) 
        {
            this.logs.Add(le);
            if (this.logs.Count > this.maxCapacity) this.logs.RemoveAt(0);
            if (this.scrolling) this.logView.ScrollIntoView(this.logView.Items.GetItemAt(this.logView.Items.Count-1));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.scrolling = !this.scrolling;
            // The label names what a click would do, so it reads off while scrolling is on.
            if (this.scrolling) this.ScrollBtn.Content = "Autoscroll off";
            else this.ScrollBtn.Content = "Autoscroll on";
        }

        private void LogLvlCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (this.LogLvlCombo.SelectedIndex)
            {
                case 0 :
                    Logger.Instance().setLogLevel(Logger.LogLevel.All);
                    break;
                case 1 :
                    Logger.Instance().setLogLevel(Logger.LogLevel.Debug);
                    break;
                case 2 :
                    Logger.Instance().setLogLevel(Logger.LogLevel.Info);
                    break;
                case 3 :
                    Logger.Instance().setLogLevel(Logger.LogLevel.Error);
                    break;
                case 4 :
                    Logger.Instance().setLogLevel(Logger.LogLevel.Fatal);
                    break;
            }
        }
    }
}
