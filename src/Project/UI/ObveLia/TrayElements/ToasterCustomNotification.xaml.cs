/*
 * Shows a custom notification as a tray balloon, with heading, message, title and icon held in
 * dependency properties for XAML binding. The constructor switches to right-to-left layout for
 * right-to-left UI cultures, and it takes over balloon closing so the closing state is recorded.
 * It also fills the title from the application name, and when a custom notification is scheduled,
 * any mouse press opens the main window. The OK button closes the popup and the balloon and then
 * shuts the application down, while hovering restarts the balloon's close timer unless closing has
 * begun.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

using Torritix.Asimov.Logger;
using Torritix.DCU.ViewModels;
using Torritix.GUI.Core.Interop;
using Torritix.GUI.Core.TrayElements;

namespace Torritix.DCU.TrayElements
{
    /// <summary>
    /// Interaction logic for ToasterCustomNotification.xaml
    /// </summary>
    public partial class ToasterCustomNotification : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ToasterCustomNotification));
        public delegate void ToasterClickedDelegate();
        /// <summary>
        /// Set by OnBalloonClosing and read by Grid_MouseEnter, so the close timer is not reset
        /// once closing has started.
        /// </summary>
        private bool isClosing;
        public static readonly DependencyProperty HeadingProperty;
        public static readonly DependencyProperty MessageProperty;
        public static readonly DependencyProperty BalloonTitleProperty;
        public static readonly DependencyProperty BalloonIconProperty;

        /// <summary>
        /// A public delegate field with no subscribers by default; ToasterClicked checks it for
        /// null before calling it.
        /// </summary>
        public ToasterClickedDelegate OnToasterClicked;
        public ViewModelLocator ViewModelLocator { get; }

        public void ToasterClicked()
        {
            if (OnToasterClicked != null)
            {
                OnToasterClicked();
            }
        }

        public ToasterCustomNotification()
        {
            InitializeComponent();


            // Only the current UI culture's text direction is checked; the layout is otherwise
            // left as the XAML defines it.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft == true)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            // Registers OnBalloonClosing on this control for the tray icon's balloon-closing
            // event.
            SysTrayIcon.AddBalloonClosingHandler(this, this.OnBalloonClosing);

            BalloonTitle = App.ApplicationInfo.Name;

            // Checked once, when the control is built, so a later change to the flag adds no
            // handler.
            if (App.Current.CustomNotificationScheduled)
            {
                this.MouseDown += new MouseButtonEventHandler(LaunchApp);
            }
        }

        /// <summary>
        /// Registers all four string properties once per type, each with an empty-string default.
        /// </summary>
        static ToasterCustomNotification()
        {
            HeadingProperty = DependencyProperty.Register(nameof(Heading), typeof(string), typeof(ToasterCustomNotification), new FrameworkPropertyMetadata(""));
            MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(ToasterCustomNotification), new FrameworkPropertyMetadata(""));
            BalloonTitleProperty = DependencyProperty.Register(nameof(BalloonTitle), typeof(string), typeof(ToasterCustomNotification), new FrameworkPropertyMetadata(""));
            BalloonIconProperty = DependencyProperty.Register(nameof(BalloonIcon), typeof(string), typeof(ToasterCustomNotification), new FrameworkPropertyMetadata(""));

        }

        public string Heading
        {
            get => (string)this.GetValue(HeadingProperty);
            set => this.SetValue(HeadingProperty, value);
        }

        public string Message
        {
            get => (string)this.GetValue(MessageProperty);
            set => this.SetValue(MessageProperty, value);
        }

        public string BalloonTitle
        {
            get => (string)this.GetValue(BalloonTitleProperty);
            set => this.SetValue(BalloonTitleProperty, value);
        }

        public string BalloonIcon
        {
            get => (string)this.GetValue(BalloonIconProperty);
            set => this.SetValue(BalloonIconProperty, value);
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from travelling further, and the flag
            // records that closing has begun.
            e.Handled = true;
            this.isClosing = true;
        }

        private void AlmostAnywhere_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToasterClicked();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ((Popup)this.Parent).IsOpen = false;
            SysTrayIcon.GetParentTaskbarIcon(this).CloseBalloon();
            // Logs the button's displayed text, so the log shows the localized label the user
            // clicked.
            _logger.Info("Closing ObveLia Client because " + OkButtonText.Text + " was selected in toast.");
            // Invoking through the application dispatcher runs Shutdown on the UI thread.
            App.Current.Dispatcher.Invoke(new Action(App.Current.Shutdown));
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.isClosing)
            {
                return;
            }

            // While the balloon is not closing, hovering restarts its auto-close countdown so it
            // stays up while the user reads it.
            SysTrayIcon.GetParentTaskbarIcon(this).ResetBalloonCloseTimer();
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            ((Popup)this.Parent).IsOpen = false;
        }

        private void LaunchApp(object sender, EventArgs e)
        {
            LaunchGUI();
        }

        private void LaunchGUI()
        {
            // A new main window is created when there is none or when the current one is some
            // other window type, and the splash is shown first.
            if (App.Current.MainWindow == null || !(App.Current.MainWindow is MainWindow))
            {
                App.Current.DisplaySplash();
                App.Current.MainWindow = new MainWindow();
            }

            App.Current.MainWindow.WindowState = WindowState.Normal;
            // Topmost, Activate, Show and the native SetForegroundWindow call together bring the
            // window to the front over other applications.
            App.Current.MainWindow.Topmost = true;
            App.Current.MainWindow.Activate();
            App.Current.MainWindow.Show();
            WinApi.SetForegroundWindow(new WindowInteropHelper(App.Current.MainWindow).Handle);
            App.Current.SystemTrayIcon.CloseBalloon();
            App.Current.SystemTrayIcon.Close();
            // The tray icon is closed and cleared here, so any later use of SystemTrayIcon must
            // allow for null.
            App.Current.SystemTrayIcon = null;
        }
    }
}
