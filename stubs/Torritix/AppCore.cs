// Stand-in for the maker's Torritix.App.Core assembly: only the members that ObveLia calls.
namespace Torritix.App.Core.Configuration
{
    public static class CommonCfg
    {
        public static string TorritixPrivacyStatementUrl { get; set; } = "https://www.torritix.com/privacy";
    }
}
