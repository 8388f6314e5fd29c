using System.Configuration;

namespace BRARENEX.Common.Constants
{
    public static class ApplicationSettings
    {
        /// <summary>
        /// The most Skype users one bulk addition may add: appSetting SkypeMaximumUsersAllowedToAddInBulk,
        /// read once.
        /// </summary>
        public static readonly int SkypeMaximumUsersAllowedToAddInBulk = Read("SkypeMaximumUsersAllowedToAddInBulk", 50);

        private static int Read(string key, int otherwise)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : otherwise;
        }
    }
}
