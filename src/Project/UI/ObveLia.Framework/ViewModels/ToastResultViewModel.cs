using Torritix.Asimov.FrameworkCore.Serialization;
using Torritix.Asimov.ServiceShell.Configuration;
using Torritix.Asimov.UserSettings.Configuration;
using Torritix.Clarity.MVVM;
using Torritix.DCU.ViewModels.Interface;

namespace Torritix.DCU.ViewModels
{
    /// <summary>
    /// Toast requests and answers of the update service
    /// </summary>
    public class ToastResultViewModel : ViewModel, IToastResultViewModel
    {
        #region Public Properties
        /// <summary>
        /// Toast that was answered
        /// </summary>
        public string ToastName { get; set; }

        /// <summary>
        /// Command chosen on the toast
        /// </summary>
        public string CommandId { get; set; }

        /// <summary>
        /// Result of the toast: the command recorded for it
        /// </summary>
        public object ToastResult => CommandId;

        /// <summary>
        /// Updates found by the service
        /// </summary>
        public int UpdateCount => ServiceCfg.UpdateScheduler.UpdateCount;
        #endregion

        #region Public Methods
        /// <summary>
        /// No toast while there is no update to tell of
        /// </summary>
        public bool CanCreateToast() => UpdateCount > 0;

        /// <summary>
        /// Custom notification of the settings, null when there is none
        /// </summary>
        public CustomNotification GetCustomNotificationDetails() =>
            string.IsNullOrEmpty(Settings.Schedule.CustomNotification) ? null : Json.Deserialize<CustomNotification>(Settings.Schedule.CustomNotification);
        #endregion
    }
}
