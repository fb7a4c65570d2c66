/*
 * Starts the client. It loads the user settings and the update service's state from two registry
 * keys and builds the view models. When the first argument is an absolute URI, it passes the URI's
 * path to the handler chosen by its scheme. It then does one of three things: shows the
 * administrator's custom notification as a tray balloon, opens the splash and main window, or
 * shuts down. That choice reads CanShowMainWindow and the toast view model's CommandId after the
 * request is handled, so values set while handling it decide the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Torritix.Asimov.Configuration;
using Torritix.Asimov.Configuration.Provider;
using Torritix.Asimov.Configuration.Storage;
using Torritix.Asimov.FrameworkCore.Serialization;
using Torritix.Asimov.Logger;
using Torritix.Asimov.ServiceShell.Configuration;
using Torritix.Asimov.UserSettings.Configuration;
using Torritix.DCU.Toast;
using Torritix.DCU.TrayElements;
using Torritix.DCU.ViewModels;
using Torritix.GUI.Core.TrayElements;

namespace Torritix.DCU
{
    /// <summary>
    /// Interaction logic for App.xaml: answers the update service's request, else opens the main window
    /// </summary>
    public partial class App : Application
    {
        #region Private Members
        private static readonly ILog _logger = LogManager.GetLogger(typeof(App));
        #endregion

        #region Public Properties
        /// <summary>
        /// Hides Application.Current behind a typed property; the cast throws if the running
        /// Application isn't an App.
        /// </summary>
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// Name of the application
        /// </summary>
        public static AssemblyName ApplicationInfo { get; } = Assembly.GetEntryAssembly().GetName();

        /// <summary>
        /// Null until OnStartup sets it. MainWindow reads it in its constructor, so it must be set
        /// before any window is built.
        /// </summary>
        public ViewModelLocator ViewModelLocator { get; private set; }

        /// <summary>
        /// False once a toast request keeps the main window closed
        /// </summary>
        public bool CanShowMainWindow { get; set; } = true;

        /// <summary>
        /// The custom notification is shown as a tray balloon, as Windows toasts are off
        /// </summary>
        public bool CustomNotificationScheduled { get; private set; }

        /// <summary>
        /// OnStartup sets it only on the custom-notification path; otherwise it stays null unless
        /// set from outside.
        /// </summary>
        public SysTrayIcon SystemTrayIcon { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// FindResource throws when the key is missing, and the cast throws when the resource isn't
        /// a T.
        /// </summary>
        public static T LoadResource<T>(string key) => (T)Current.FindResource(key);

        /// <summary>
        /// No toast while another instance of the client has its main window open
        /// </summary>
        public static bool CanCreateToast()
        {
            var current = Process.GetCurrentProcess();
            // Looks for other processes with the same name that own a main window. The current
            // process is excluded by Id so the client never blocks itself.
            return !Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id && p.MainWindowHandle != IntPtr.Zero);
        }

        /// <summary>
        /// Toasts shown even while notifications are disabled
        /// </summary>
        public static bool IsMandatoryToasts(string toastName) =>
            new[] { "CustomNotificationScheduled", "SystemRebootScheduled", "SystemRestartDeferralScheduled" }.Contains(toastName, StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Restart deferrals left, and the time the restart is deferred to
        /// </summary>
        public static int RestartDeferRemaining(out string timestamp)
        {
            var taken = ServiceCfg.UpdateScheduler.DeferralRestartTimestamp;
            // Each restart deferral already taken is stored as one date in a JSON list. An empty
            // string means none were taken, which gives a count of zero.
            var count = string.IsNullOrEmpty(taken) ? 0 : Json.Deserialize<List<DateTime>>(taken).Count;
            // Now plus DeferRestartInterval hours: an interval of 4 at 17:05 gives 21:05 in the
            // time part, and the date part rolls over past midnight.
            timestamp = DateTime.Now.AddHours(Settings.Schedule.DeferRestartInterval).ToString("MM/dd HH:mm", CultureInfo.InvariantCulture);
            // Allowed minus taken, floored at zero. For example, 3 allowed and 1 taken gives 2,
            // while 3 allowed and 5 taken gives 0 rather than -2.
            return Math.Max(0, Settings.Schedule.DeferRestartCount - count);
        }

        /// <summary>
        /// The true argument makes the splash close by itself once the application has loaded.
        /// </summary>
        public void DisplaySplash() => new SplashScreen("Assets/Splash.png").Show(true);
        #endregion

        #region Protected Methods
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Both configurations must load before the view models or the request handler read
            // Settings or ServiceCfg; each reads from a single registry key.
            ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(new ConfigStorage[] { new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Clients\\ObveLia") }));
            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new ConfigStorage[] { new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service") }));
            // Created after the settings load and before the request is handled, because the
            // custom notification and MainWindow both read it.
            ViewModelLocator = new ViewModelLocator();

            // Only a first argument that parses as an absolute URI counts as a request; anything
            // else goes straight to the window choice.
            if (e.Args.Length > 0 && Uri.TryCreate(e.Args[0], UriKind.Absolute, out var uri))
            {
                try
                {
                    // The return value is only logged.
                    var result = new ToastPathHandlerFactory().GetUriPathHandler(uri.Scheme).Invoke(uri.AbsolutePath);
                    _logger.Info($"Request {uri} returned {result}");
                }
                catch (ArgumentException ex)
                {
                    // Only ArgumentException is caught, so startup continues to the window choice;
                    // any other exception leaves OnStartup.
                    _logger.Error(ex.Message, ex);
                }
                // True only for this path, compared ignoring case, and only when the Windows toast
                // notifier's setting is anything but Enabled, such as disabled by the user or by
                // policy.
                CustomNotificationScheduled = string.Equals(uri.AbsolutePath, "/Create/CustomNotificationScheduled", StringComparison.InvariantCultureIgnoreCase)
                    && global::Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier().Setting != global::Windows.UI.Notifications.NotificationSetting.Enabled;
            }

            if (CustomNotificationScheduled)
            {
                // Null when the setting is empty; the null-conditional reads below then give a
                // balloon with no heading or message.
                var notification = ViewModelLocator.ToastResultViewModel.GetCustomNotificationDetails();
                SystemTrayIcon = new SysTrayIcon
                {
                    IconSource = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "Toast", "app.ico"))),
                    ToolTipText = ApplicationInfo.Name
                };
                // The icon belongs to no window on this path, so it is created explicitly before a
                // balloon can be shown on it.
                SystemTrayIcon.ForceCreate(false);
                SystemTrayIcon.ShowCustomBalloon(new ToasterCustomNotification { Heading = notification?.heading, Message = notification?.body }, PopupAnimation.Slide, null);
            }
            else if (CanShowMainWindow || ViewModelLocator.ToastResultViewModel.CommandId == "AppLaunch")
            {
                // Reached when CanShowMainWindow is still true or the recorded command is
                // AppLaunch.
                DisplaySplash();
                MainWindow = new MainWindow();
                MainWindow.Show();
            }
            else
            {
                // A handled request that cleared CanShowMainWindow and wasn't AppLaunch needs no
                // UI, so the process exits.
                Shutdown();
            }
        }
        #endregion
    }
}
