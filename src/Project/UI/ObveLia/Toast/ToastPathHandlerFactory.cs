/*
 * Serves the "dcu.centennial" URI schema with a provider that has two path routes: one builds and
 * shows a toast by name, and one records which toast command was chosen. Create first stops the
 * main window from showing. It then drops the request when notifications are turned off for a
 * non-mandatory toast or when the app says no toast can be created. Otherwise it maps the incoming
 * names onto a smaller set of toast classes, which are fed from the shared toast result view
 * model. Execute writes the toast name and command id into that same view model and returns its
 * result, so the two routes share state through it.
 */
using Torritix.Asimov.FrameworkCore.RequestHandler;
using Torritix.Asimov.Logger;
using Torritix.DCU.ViewModels;
using System;

namespace Torritix.DCU.Toast
{
    public sealed class ToastPathHandlerFactory : IUriPathHandlerFactory
    {
        /// <summary>
        /// A string switch compares ordinally, so the schema must match exactly in case; any other
        /// value throws ArgumentException.
        /// </summary>
        public IUriPathHandler GetUriPathHandler(string schema)
        {
            switch (schema)
            {
                case "dcu.centennial":
                    // The generic handler is typed on the provider, whose UriPathInvoke attributes
                    // define the routes it can serve.
                    return new UriPathHandler<DCUCentennialProvider>();
                default:
                    throw new ArgumentException($"'{schema}' schema is not supported by '{GetType().FullName}'");
            }
        }

        public class DCUCentennialProvider
        {
            /// <summary>
            /// Static, so all provider instances share one logger.
            /// </summary>
            static readonly ILog _logger = LogManager.GetLogger(typeof(DCUCentennialProvider));

            /// <summary>
            /// Read from the running application when the provider is constructed, so the view
            /// model locator must already exist at that point.
            /// </summary>
            DCU.ViewModels.Interface.IToastResultViewModel _toastResultViewModel = App.Current.ViewModelLocator.ToastResultViewModel;

            /// <summary>
            /// The {toastName} segment of the path is bound to the toastName parameter.
            /// </summary>
            [UriPathInvoke("/Create/{toastName}")]
            public object Create(string toastName)
            {
                // Modified code to close GUI when toast close button is pressed Fix for DCU-61459
                App.Current.CanShowMainWindow = false;
                // Logged before any filtering, so even requests that are dropped leave a trace.
                _logger.Info("Toast Requested : " + toastName);
                Torritix.GUI.Core.Toast.ToastContent toast;
                //DCU-61459 : Check Notification setting and create toast
                var settings = Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier().Setting;
                // The system notification setting is only logged here and does not change which
                // branch runs.
                _logger.Info($"System notification setting is {settings}");
                // Toasts that the app counts as mandatory still go through when the user has
                // disabled notifications.
                if (Asimov.UserSettings.Configuration.Settings.Schedule.DisableNotification == true && !Torritix.DCU.App.IsMandatoryToasts(toastName))
                {
                    _logger.Info("Notifications are disabled. No need to create " + toastName + " toast");
                    // Returns true, the same value as a shown toast, even though nothing is
                    // displayed.
                    return true;
                }
                // This is a second gate, separate from the view model's own CanCreateToast check
                // used further down.
                if (!App.CanCreateToast())
                {
                    _logger.Info("GUI is active. No need to create " + toastName + " toast");
                    return true;
                }
                // Every name comparison in Create ignores case, so "rebootrequired" is handled the
                // same as "RebootRequired".
                if (string.Equals(toastName, "CustomNotificationScheduled", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        _logger.Info("Getting Custom Notification Scheduled toast content");
                        // A null result is logged and the method still returns true with no toast
                        // shown.
                        var toastNotification = _toastResultViewModel.GetCustomNotificationDetails();
                        if (toastNotification != null)
                        {
                            _logger.Info("Applying Custom Notification Scheduled toast format");

                            // The custom toast is built with the UWP toolkit builder and shown
                            // directly, so it never reaches the shared toast.Show call at the end.
                            var builder = new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder();
                            // The Reminder scenario keeps the toast on screen until the user acts
                            // on it, rather than letting it time out.
                            builder.SetToastScenario(Microsoft.Toolkit.Uwp.Notifications.ToastScenario.Reminder);
                            //<Heading tag>
                            builder.AddText(toastNotification.heading, null, true, 2);

                            //<logo tag>
                            builder.AddAppLogoOverride(new Uri("ms-appx:///Assets/Toast/app.ico"));

                            //<Body tag>
                            builder.AddText("");
                            // An empty text line is added before the body. The body then goes
                            // through group, subgroup and adaptive text, the nesting the toolkit
                            // needs for styled text that wraps and aligns left.
                            var adaptiveText = new Microsoft.Toolkit.Uwp.Notifications.AdaptiveText { Text = toastNotification.body, HintStyle = Microsoft.Toolkit.Uwp.Notifications.AdaptiveTextStyle.CaptionSubtle, HintWrap = true, HintAlign = Microsoft.Toolkit.Uwp.Notifications.AdaptiveTextAlign.Left };
                            var adaptiveSubgroup = new Microsoft.Toolkit.Uwp.Notifications.AdaptiveSubgroup { Children = { adaptiveText } };
                            var adaptiveGroup = new Microsoft.Toolkit.Uwp.Notifications.AdaptiveGroup { Children = { adaptiveSubgroup } };
                            // Added as a visual child after the heading and spacer, so it shows
                            // below them.
                            builder.AddVisualChild(adaptiveGroup);

                            //<action tag>
                            builder.AddButton(new Microsoft.Toolkit.Uwp.Notifications.ToastButton().SetContent(App.LoadResource<string>("localOKButton")).AddArgument("action", "OK"));
                            // The toast is shown only when content exists; a failure anywhere in
                            // the build is caught below.
                            builder.Show();
                        }
                        else
                        {
                            _logger.Info("Custom notification content is null.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from building or showing the custom toast are logged and
                        // swallowed, and the method still returns true.
                        _logger.Error("Error", ex);
                    }
                    return true;
                }
                else
                {
                    // Both names produce the same download-ready toast.
                    if (string.Equals(toastName, "NewUpdatesToDownload", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(toastName, "MeteredConnection", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // same toast/toastResultViewModel for these
                        toastName = "DownloadReady";
                        //Fix for DCU-61061, is toast Create asked asked to be supressed
                        if (_toastResultViewModel.CanCreateToast())
                        {
                            // The toast is given the app name and the view model's current update
                            // count.
                            toast = new GUI.Core.Toast.DownloadReadyToast(App.ApplicationInfo.Name, _toastResultViewModel.UpdateCount);
                        }
                        else
                        {
                            // When the view model suppresses creation, true is returned without
                            // showing anything.
                            return true;
                        }
                    }
                    else if (string.Equals(toastName, "NewUpdatesReadyToApply", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // This is the plain install-ready case; the deferred-notification variant
                        // below chooses between forced and deferred toasts instead.
                        toastName = "InstallReady";
                        //Fix for DCU-61061, is toast Create asked asked to be supressed
                        if (_toastResultViewModel.CanCreateToast())
                        {
                            toast = new GUI.Core.Toast.InstallReadyToast(App.ApplicationInfo.Name, _toastResultViewModel.UpdateCount);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (string.Equals(toastName, "NewUpdatesReadyToApplyDeferredNotification", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // This variant reads deferral data from the service configuration to
                        // decide which install toast to build.
                        toastName = "InstallReady";
                        //Fix for DCU-61061, is toast Create asked asked to be supressed
                        if (_toastResultViewModel.CanCreateToast())
                        {
                            // Get the registry access instance
                            _logger.Info("instantiating Registry Access For toast.");
                            // Points the service configuration at a registry storage under HKLM
                            // before any values are read, so the scheduler values below come from
                            // that key.
                            Asimov.Configuration.ConfigManager.Configure(typeof(Asimov.ServiceShell.Configuration.ServiceCfg), new Asimov.Configuration.Provider.FirstReadLastWriteSelector(new Asimov.Configuration.Storage.ConfigStorage[] { new Asimov.Configuration.Storage.RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service"), }));

                            // The maximum deferral install time is passed to either toast below
                            // together with the deferral count.
                            var max = Asimov.ServiceShell.Configuration.ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime;
                            var interval = Asimov.ServiceShell.Configuration.ServiceCfg.UpdateScheduler.DeferralInstallInterval;

                            // An empty stored string gives null, which leads to the error path.
                            // Other text is parsed as a JSON list of DateTime values; "[]" gives
                            // an empty list.
                            System.Collections.Generic.List<DateTime> deferrals = Asimov.ServiceShell.Configuration.ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp != string.Empty ? Asimov.FrameworkCore.Serialization.Json.Deserialize<System.Collections.Generic.List<System.DateTime>>(Asimov.ServiceShell.Configuration.ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp) : null;
                            if (deferrals == null)
                            {
                                _logger.Error("Invalid values of deferral intervals/deferral count cannot generate the toast notifications");
                                // This is the only Create path that returns false after logging an
                                // error.
                                return false;
                            }
                            // Zero recorded deferrals builds the forced install toast, and one or
                            // more builds the deferred toast. With two stored timestamps,
                            // InstallReadyDeferredToast is created with count 2.
                            if (deferrals.Count < 1)
                            {
                                toast = new GUI.Core.Toast.InstallReadyForcedToast(App.ApplicationInfo.Name, _toastResultViewModel.UpdateCount, max, deferrals.Count);
                            }
                            else
                            {
                                toast = new GUI.Core.Toast.InstallReadyDeferredToast(App.ApplicationInfo.Name, _toastResultViewModel.UpdateCount, max, deferrals.Count);
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (string.Equals(toastName, "RebootRequired", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(toastName, "UpdatesAppliedRequiresReboot", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(toastName, "BIOSUpdatedRequiresReboot", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // same toast/toastrResultViewModel result for these
                        toastName = "RebootRequired";
                        // All three reboot names share one toast, which needs only the app name.
                        toast = new GUI.Core.Toast.RebootRequiredToast(App.ApplicationInfo.Name);
                    }
                    else if (string.Equals(toastName, "UpdatesApplied", StringComparison.InvariantCultureIgnoreCase))
                    {
                        toast = new GUI.Core.Toast.UpdatesAppliedToast(App.ApplicationInfo.Name);
                    }
                    else if (string.Equals(toastName, "FirstScanAfterOOBE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // No toast is built. The command id is set to AppLaunch, and false is
                        // returned, unlike the other skipped paths, which return true.
                        _toastResultViewModel.CommandId = "AppLaunch";
                        return false;
                    }
                    else if (string.Equals(toastName, "SystemRebootScheduled", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Retrieve the time 5 minutes ahead
                        var ts = DateTime.Now.AddMinutes(5);
                        // The time is formatted with the invariant culture as MM/dd HH:mm, so a
                        // request at 14:03 shows 14:08 in its time part, whatever the user's
                        // locale.
                        toast = new GUI.Core.Toast.PersistentRestartScheduledToast(App.ApplicationInfo.Name, ts.ToString("MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else if (string.Equals(toastName, "SystemRestartDeferralScheduled", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Returns the number of restart deferrals left and gives the scheduled
                        // restart timestamp through the out parameter.
                        var deferrings = App.RestartDeferRemaining(out string timestamp);
                        string msg = string.Empty;

                        // With no deferrals left, the persistent restart toast carries the
                        // remaining-deferrals message formatted with 0. Otherwise the deferrable
                        // toast is shown with the count and the user's restart defer interval.
                        if (deferrings == 0)
                        {
                            msg = string.Format(App.LoadResource<String>("localDeferralsRemainingMessage"), deferrings);
                            toast = new GUI.Core.Toast.PersistentRestartScheduledToast(App.ApplicationInfo.Name, timestamp, msg);
                        }
                        else
                        {
                            msg = string.Format(App.LoadResource<String>("localDeferredNotificationMessage"), deferrings, Asimov.UserSettings.Configuration.Settings.Schedule.DeferRestartInterval);
                            toast = new GUI.Core.Toast.DeferRestartScheduledToast(App.ApplicationInfo.Name, timestamp, msg);
                        }
                    }
                    else
                    {
                        // Names that match no branch are ignored, and true is returned.
                        return true;
                    }
                }

                // Every branch that reaches this line has assigned toast; all the others have
                // already returned.
                toast.Show();
                return true;
            }

            /// <summary>
            /// The {toastName} and {commandId} path segments are bound to the two parameters.
            /// </summary>
            [UriPathInvoke("/Execute/{toastName}/{commandId}")]
            public object Execute(string toastName, string commandId)
            {
                _toastResultViewModel.ToastName = toastName;
                _toastResultViewModel.CommandId = commandId;

                // The name and command are stored first so that the view model's ToastResult
                // reflects this invocation.
                return _toastResultViewModel.ToastResult;
            }

        }
    }
}
