/*
 * Holds one notice shown with the mailbox. Load reads it from a server Hashtable and, at load
 * time, also builds a relative send-time label.
 */
using UnityEngine;
using System.Collections;
using System;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.MailBox 
{
	public class MailNoticeData
	{
        public string title;
        public string content;
        public string img;
        public int recvTime;
        public string sendTime;
        public string hyperlink;
        public bool isNew;

        public MailNoticeData()
        {
             
        }

        public void Load(Hashtable tb)
        {
            title = Utils.Utils.LoadString(tb, "title");
            img = Utils.Utils.LoadString(tb, "image");
            // An empty image value falls back to the default image name notice_img01.
            if (string.Equals(img, string.Empty))
            {
                img = "notice_img01";
            }
            // startTime is read as a long and narrowed to int. This keeps recvTime in the same
            // integer form as the int-cast GetTimeStamp value it is subtracted from below.
            recvTime = (int)Utils.Utils.LoadLong(tb, "startTime");
            content = Utils.Utils.LoadString(tb, "description");
            hyperlink = Utils.Utils.LoadString(tb, "hyperlink");

            // sendTime is computed once from the elapsed amount and is not refreshed later. For
            // example, now 1000 and recvTime 400 pass 600 to GetTimeBeforeString.
            sendTime = TimeUtils.GetTimeBeforeString((int)TimeUtils.GetTimeStamp() - recvTime);
        }
	}
}
