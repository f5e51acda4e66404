/*
 * A notification mail. base.Load fills the shared Mail fields, then the title, text body, optional
 * details link and read flag are read from the same Hashtable.
 */
using System.Collections;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Localization;

namespace  Telnenex.SailCraft.Game.Mailbox 
{
	public class MailNotification : Mail
	{
        public string title;
        public string content;
        public string detailsUrl;
        public bool isReaded;

		public MailNotification()
		{
		}


        public override void Load(Hashtable tb)
        {
            base.Load(tb);

            this.title = Utils.Utils.LoadString(tb, "title");
            this.content = Utils.Utils.LoadString(tb, "text");
            this.detailsUrl = Utils.Utils.LoadString(tb, "details_url");
            this.isReaded = Utils.Utils.LoadBool(tb, "is_read");
        }

        /// <summary>
        /// True only when a non-empty details_url was loaded, so callers can tell whether there is
        /// a link to offer.
        /// </summary>
        public bool HasDetailsUrl
        {
            get
            {
                return !string.IsNullOrEmpty(detailsUrl);
            }
        }
	}
}
