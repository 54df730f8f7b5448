/*
 * Holds user settings, mostly as strings, plus window position integers, and exposes the most
 * recently constructed instance through the static self field, which Everhour_API reads.
 */
namespace Prirarix
{
    public class Config
    {
        public static Config self;

        public int x_window_position = 0;
        public int y_window_position = 0;
        public string api_key = "";
        public string api_key_desktime = "";
        public string startWithWindows = "false";
        public string showTotalTime = "true";
        public string useBlockEvent= "true";
        public string idleTime = "5";
        public string maxTasks= "8";
        

        public static string version = "1107";

        public Config()
        {
            self = this;
        }
    }
}
