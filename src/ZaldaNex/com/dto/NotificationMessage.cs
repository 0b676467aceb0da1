using System.Collections.Generic;

namespace ZaldaNex.com.dto
{
    /// <summary>
    /// A notification to show on the phone: the alert fields of AlertIOS and the fields of APS;
    /// TIPO names the kind and DataExtra goes with it to the app when it is opened.
    /// </summary>
    public class NotificationMessage : AlertIOS
    {
        public string sound { get; set; }
        public long badge { get; set; }
        public string url { get; set; }
        public long content_available { get; set; }
        public string category { get; set; }
        public string TIPO { get; set; }
        public Dictionary<string, string> DataExtra { get; set; } = new Dictionary<string, string>();
    }
}
