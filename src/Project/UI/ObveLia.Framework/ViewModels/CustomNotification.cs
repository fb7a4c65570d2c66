namespace Torritix.DCU.ViewModels
{
    /// <summary>
    /// Administrator's custom notification, as the setting holds it
    /// </summary>
    public class CustomNotification
    {
        /// <summary>
        /// Named as the keys of the setting's JSON, {"heading":…,"body":…}.
        /// </summary>
        public string heading;
        public string body;
    }
}
