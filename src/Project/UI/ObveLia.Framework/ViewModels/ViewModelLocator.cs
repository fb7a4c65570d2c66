/*
 * Builds one toast view model and one consent view model with the locator, then returns those same
 * instances on every later read.
 */
using Torritix.DCU.ViewModels.Base;
using Torritix.DCU.ViewModels.Interface;

namespace Torritix.DCU.ViewModels
{
    /// <summary>
    /// View models of the client
    /// </summary>
    public class ViewModelLocator
    {
        public IToastResultViewModel ToastResultViewModel { get; } = new ToastResultViewModel();
        public UserConsentViewModelBase UserConsentViewModel { get; } = new UserConsentViewModelBase();
    }
}
