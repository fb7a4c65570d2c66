/*
 * Checks both view models as a ViewModelLocator hands them out, setting the static Settings and
 * ServiceCfg values directly before each check. Those values are static and outlive each test, so
 * every test first sets what it relies on.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Torritix.App.Core.Configuration;
using Torritix.Asimov.ServiceShell.Configuration;
using Torritix.Asimov.UserSettings.Configuration;
using Torritix.DCU.ViewModels;
using Xunit;

namespace Torritix.DCU.Tests
{
    /// <summary>
    /// The view models as the client's ViewModelLocator hands them out; one class, as they share static settings
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own locator and
        /// view models.
        /// </summary>
        private readonly ViewModelLocator _locator = new ViewModelLocator();

        [Fact]
        public void UserConsentChangesTheSettingAndTellsTheView()
        {
            var viewModel = _locator.UserConsentViewModel;
            var changed = new List<string>();
            viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // Starting from false proves that the setter itself wrote the setting.
            Settings.General.UserConsent = false;

            viewModel.UserConsent = true;

            Assert.True(Settings.General.UserConsent);
            // Exactly one change notification is expected, named for the property.
            Assert.Equal(new[] { nameof(viewModel.UserConsent) }, changed);
        }

        [Fact]
        public void LockedSettingsDisableTheConsentCheckbox()
        {
            Settings.General.LockSettings = true;
            Assert.False(_locator.UserConsentViewModel.IsUserConsentEnabled);
            Settings.General.LockSettings = false;
            Assert.True(_locator.UserConsentViewModel.IsUserConsentEnabled);
        }

        [Fact]
        public void PrivacyStatementThatCannotOpenIsLogged()
        {
            var log = new StringTraceListener();
            Trace.Listeners.Add(log);
            // An empty URL cannot open. The test then looks for the view model's type name, which
            // the logger puts before each message in the trace output.
            CommonCfg.TorritixPrivacyStatementUrl = string.Empty;
            try
            {
                _locator.UserConsentViewModel.LaunchPrivacyStatementCommand.Execute(null);
            }
            finally
            {
                // Removed in finally, so it never collects output from later tests, even when
                // Execute throws.
                Trace.Listeners.Remove(log);
            }
            Assert.Contains("UserConsentViewModelBase", log.Text);
        }

        [Fact]
        public void ToastOnlyWhenThereAreUpdates()
        {
            var toasts = _locator.ToastResultViewModel;
            ServiceCfg.UpdateScheduler.UpdateCount = 0;
            Assert.False(toasts.CanCreateToast());
            ServiceCfg.UpdateScheduler.UpdateCount = 3;
            Assert.True(toasts.CanCreateToast());
            Assert.Equal(3, toasts.UpdateCount);
        }

        [Fact]
        public void CustomNotificationIsReadFromItsSetting()
        {
            // Deserialize includes fields, which is how heading and body get filled from the
            // matching keys.
            Settings.Schedule.CustomNotification = "{\"heading\":\"Maintenance\",\"body\":\"Tonight at 8\"}";
            var notification = _locator.ToastResultViewModel.GetCustomNotificationDetails();
            Assert.Equal(("Maintenance", "Tonight at 8"), (notification.heading, notification.body));

            // An empty setting gives null rather than a parse error.
            Settings.Schedule.CustomNotification = string.Empty;
            Assert.Null(_locator.ToastResultViewModel.GetCustomNotificationDetails());
        }

        /// <summary>
        /// Write and WriteLine both append with no newline, so all trace output ends up as one
        /// string.
        /// </summary>
        private sealed class StringTraceListener : TraceListener
        {
            public string Text { get; private set; } = string.Empty;
            public override void Write(string message) => Text += message;
            public override void WriteLine(string message) => Text += message;
        }
    }
}
