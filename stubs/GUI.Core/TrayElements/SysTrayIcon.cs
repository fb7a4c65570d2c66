// Stand-in for the maker's GUI.Core tray icon, on H.NotifyIcon's TaskbarIcon.
using H.NotifyIcon;

namespace Torritix.GUI.Core.TrayElements
{
    public class SysTrayIcon : TaskbarIcon
    {
        /// <summary>
        /// Removes the icon from the tray
        /// </summary>
        public void Close() => Dispose();
    }
}
