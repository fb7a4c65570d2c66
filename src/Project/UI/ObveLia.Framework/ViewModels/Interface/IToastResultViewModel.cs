namespace Torritix.DCU.ViewModels.Interface
{
    /// <summary>
    /// Toast requests and answers of the update service
    /// </summary>
    public interface IToastResultViewModel
    {
        string ToastName { get; set; }
        string CommandId { get; set; }
        object ToastResult { get; }
        int UpdateCount { get; }
        bool CanCreateToast();
        /// <summary>
        /// May return null; App then gives the balloon a null heading and message.
        /// </summary>
        CustomNotification GetCustomNotificationDetails();
    }
}
