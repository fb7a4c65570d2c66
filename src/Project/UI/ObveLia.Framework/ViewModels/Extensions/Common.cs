using Torritix.Asimov.UserSettings.Configuration;

namespace Torritix.DCU.ViewModels.Extensions
{
    /// <summary>
    /// The setting is read on each call, so a change applies at once.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Controls are disabled while the administrator locks the settings
        /// </summary>
        public static bool IsControlEnabled() => !Settings.General.LockSettings;
    }
}
