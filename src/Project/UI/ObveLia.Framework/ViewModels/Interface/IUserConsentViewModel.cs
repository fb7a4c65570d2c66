/*
 * Contract for consent: a settable consent flag, a read-only flag telling whether it may change,
 * and a privacy-statement command.
 */
using System.Windows.Input;

namespace Torritix.DCU.ViewModels.Interface
{
    /// <summary>
    /// User Consent View Model
    /// </summary>
    public interface IUserConsentViewModel
    {
        bool UserConsent { get; set; }
        bool IsUserConsentEnabled { get; }
        ICommand LaunchPrivacyStatementCommand { get; }
    }
}
