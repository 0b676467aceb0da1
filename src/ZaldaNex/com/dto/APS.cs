/*
 * Models a push payload. APS holds sound, badge, url, the content-available flag and category, and
 * nests the alert texts and localization keys in an AlertIOS. The NotificationMessage constructor
 * copies a message into these two objects; the parameterless constructor keeps the defaults.
 */
using System.Linq.Expressions;
namespace ZaldaNex.com.dto
{
    public class AlertIOS
    {
		public string id { get; set; }
		public string title { get; set; }
		public string body { get; set; }
		public string title_loc_key { get; set; }
		public string[] title_loc_args { get; set; }
		public string action_loc_key { get; set; }
		public string loc_key { get; set; }
		public string[] loc_args { get; set; }
		public string launch_image { get; set; }
    }

    public class APS
    {
		public APS()
		{ }

		public APS(NotificationMessage noti)
		{
			// Copies every value as it is, so a null sound in the message replaces the "default"
			// set by the initializer.
			this.sound = noti.sound;
			this.badge = noti.badge;
			this.url = noti.url;
			this.content_available = noti.content_available;
			this.category = noti.category;
			// The alert property initializer runs before this constructor body, so alert already
			// exists when these writes happen.
			alert.id = noti.id;
			alert.title = noti.title;
			alert.body = noti.body;
			alert.title_loc_key = noti.title_loc_key;
			alert.title_loc_args = noti.title_loc_args;
			alert.action_loc_key = noti.action_loc_key;
			alert.loc_key = noti.loc_key;
			alert.loc_args = noti.loc_args;
			alert.launch_image = noti.launch_image;
		}


		public AlertIOS alert { get; set; } = new AlertIOS();

		public string sound { get; set; } = "default";

		public long badge { get; set; }
		public string url { get; set; } = "";

		public long content_available { get; set; } = 1;

		public string category { get; set; }
    }
}
