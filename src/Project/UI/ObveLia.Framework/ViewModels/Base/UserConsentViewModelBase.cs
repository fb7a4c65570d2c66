/*
 * Exposes the data-collection consent flag and a command that opens the privacy statement, for
 * views that bind to consent. UserConsent reads the general settings store directly and routes
 * each write through the base view model's UpdateViewSetting, passing the property's name. The
 * command is built on first access and reused after that, and a failed launch is logged with the
 * URL attached instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Asimov.Logger;
using Torritix.Asimov.UserSettings.Configuration;
using Torritix.Clarity.MVVM;
using Torritix.DCU.ViewModels.Extensions;
using Torritix.DCU.ViewModels.Interface;

namespace Torritix.DCU.ViewModels.Base
{
    /// <summary>
    /// Base logic for User Consent View Model
    /// </summary>
    public class UserConsentViewModelBase : ViewModel, IUserConsentViewModel
    {
        #region Private Members
        /// <summary>
        /// Protected so that derived consent view models log under this base type's logger.
        /// </summary>
        protected readonly ILog _logger = LogManager.GetLogger(typeof(UserConsentViewModelBase));
        DelegateCommand _privacyLinkCommand;
        #endregion
        #region Public Properties
        /// <summary>
        /// User consent for the data collection
        /// </summary>
        public bool UserConsent
        {
            get => Settings.General.UserConsent;
            set
            {
                // The write is wrapped in a lambda so the base class controls when the setting
                // changes, and it is tagged with the UserConsent name.
                base.UpdateViewSetting(() =>
                {
                    Settings.General.UserConsent = value;
                }, nameof(UserConsent));
            }
        }

        /// <summary>
        /// Is User Consent checkbox is enabled
        /// </summary>
        public bool IsUserConsentEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Privacy Statement URL
        /// </summary>
        protected string PrivacyStatementLinkUrl => CommonCfg.TorritixPrivacyStatementUrl;

        /// <summary>
        /// Handler for the request to open URL
        /// </summary>
        public ICommand LaunchPrivacyStatementCommand => this._privacyLinkCommand ??
                        (this._privacyLinkCommand =
                        new DelegateCommand(this.DoLaunchPrivacyStatement,
                        this.CanLaunchPrivacyStatement));
        #endregion

        #region Private Methods

        private void DoLaunchPrivacyStatement()
        {
            try
            {
                // UseShellExecute must be true so the URL is opened by the shell's default
                // handler; otherwise the runtime would try to start the URL as an executable file.
                Process.Start(new ProcessStartInfo(PrivacyStatementLinkUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // The URL is added to the exception's Data before logging, so the log entry shows
                // which address failed.
                ex.Data.Add("URL", PrivacyStatementLinkUrl);
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Always true, so the privacy statement command is never disabled.
        /// </summary>
        private bool CanLaunchPrivacyStatement()
        {
            return true;
        }
        #endregion
    }
}
