// Stand-in for the maker's GUI.Core toasts: each shows a Windows toast, the app name first, then its text.
using Microsoft.Toolkit.Uwp.Notifications;

namespace Torritix.GUI.Core.Toast
{
    public abstract class ToastContent
    {
        private readonly string _name;
        private readonly string _text;

        protected ToastContent(string name, string text)
        {
            _name = name;
            _text = text;
        }

        public void Show() => new ToastContentBuilder().AddText(_name).AddText(_text).Show();
    }

    public class DownloadReadyToast : ToastContent
    {
        public DownloadReadyToast(string name, int updateCount) : base(name, $"{updateCount} updates are ready to download.") { }
    }

    public class InstallReadyToast : ToastContent
    {
        public InstallReadyToast(string name, int updateCount) : base(name, $"{updateCount} updates are ready to install.") { }
    }

    public class InstallReadyForcedToast : ToastContent
    {
        public InstallReadyForcedToast(string name, int updateCount, int maximum, int deferrals)
            : base(name, $"{updateCount} updates will be installed now ({deferrals} of {maximum} deferrals).") { }
    }

    public class InstallReadyDeferredToast : ToastContent
    {
        public InstallReadyDeferredToast(string name, int updateCount, int maximum, int deferrals)
            : base(name, $"{updateCount} updates are ready to install ({deferrals} of {maximum} deferrals).") { }
    }

    public class RebootRequiredToast : ToastContent
    {
        public RebootRequiredToast(string name) : base(name, "Restart the system to finish the updates.") { }
    }

    public class UpdatesAppliedToast : ToastContent
    {
        public UpdatesAppliedToast(string name) : base(name, "The updates are installed.") { }
    }

    public class PersistentRestartScheduledToast : ToastContent
    {
        public PersistentRestartScheduledToast(string name, string time, string message = "")
            : base(name, $"The system will restart at {time}. {message}") { }
    }

    public class DeferRestartScheduledToast : ToastContent
    {
        public DeferRestartScheduledToast(string name, string time, string message)
            : base(name, $"A restart is scheduled at {time}. {message}") { }
    }
}
