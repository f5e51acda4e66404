/*
 * Fetches three kinds of mailbox data from the server with Neton messages and keeps the results in
 * lists for the UI: attack battle logs, inbox mails and global notices. Each request stores the
 * caller's callback and sends a message, and the response handler fills a list and then invokes
 * the stored callback. Attack logs also go through local storage: whether the server answers or
 * times out, a coroutine merges server logs with those saved in a per-player file, rewrites the
 * file and rebuilds the list. Notices are flagged new by comparing their receive time with a
 * per-player value kept in PlayerPrefs.
 */
using MELVITIA.Neton;

using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.MailBox;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.IO;
using System.Text;

namespace Telnenex.SailCraft.Game.Mailbox
{
	public class MailboxData
	{
		public enum MailCategory
		{
			DefenseBattleLog = 1,
			AttackBattleLog = 2,
			Inbox = 3,
			Notice = 4,
		}
		
		private List<BattleLogInfo> mAttackBattleLogList = new List<BattleLogInfo>();
		private List<Mail> mMailList = new List<Mail>();
		private List<MailNoticeData> mNoticeDataList = new List<MailNoticeData>();

		/// <summary>
		/// Static, so shared by every instance; holds the battle ids from the latest successful
		/// attack log response, and only logs listed here are marked playable.
		/// </summary>
		private static HashSet<string> mCanPlayBackBattleIdSet = new HashSet<string>();

		private const int MAX_LOG_ITEMS_COUNT = 20;
		/// <summary>
		/// Fourteen days, 1,209,600 seconds; local logs older than this are dropped when merging.
		/// </summary>
		private const int LOG_MAX_LIFETIME_IN_SECONDS = 14 * 24 * 60 * 60;
		
		private string PersistentDataPath
		{
			get
			{
				return Application.persistentDataPath;					
			}
		}
		
		public List<BattleLogInfo> AttackBattleLogList
		{
			get
			{
				return mAttackBattleLogList;
			}
		}
		
		public delegate void OnRequestAttackBattleLogListResponseDelegate();
		public delegate void OnRequestAttackBattleLogListTimeoutDelegate();
		
		private OnRequestAttackBattleLogListResponseDelegate mOnRequestAttackBattleLogListResponse;
		private OnRequestAttackBattleLogListTimeoutDelegate mOnRequestAttackBattleLogListTimeout;
		
		public void ClearData()
		{
			mCanPlayBackBattleIdSet.Clear ();
		}
		
		/// <summary>
		/// Both the response and the timeout path end in LoadAttackBattleLogData, which calls the
		/// matching stored callback once the logs are rebuilt.
		/// </summary>
		public void RequestAttackBattleLogList(OnRequestAttackBattleLogListResponseDelegate onRequestAttackBattleLogListResponse, OnRequestAttackBattleLogListTimeoutDelegate onRequestAttackBattleLogListTimeout)
		{
			mOnRequestAttackBattleLogListResponse = onRequestAttackBattleLogListResponse;
			mOnRequestAttackBattleLogListTimeout = onRequestAttackBattleLogListTimeout;
			
			Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
			payload.Add ("mail_type", (int) MailCategory.AttackBattleLog);
			NetonMsgMailbox msg = new NetonMsgMailbox(payload);
			
			NetonUtils.SendNetonMsg(msg, OnRequestAttackBattleLogListResponse, 10f, OnRequestAttackBattleLogListTimeout, false);
		}
		
		private void OnRequestAttackBattleLogListResponse(NetonTalk talk)
		{
			int succ = UIUtils.CheckResponseSucc(talk);
			
			NetonMsg requestMsg = talk.GetRequestMsg();
			
			// The owner uin is read from the request payload, so it is available even when the
			// response failed.
			int mailboxOwnerUin = Utils.Utils.LoadInt(requestMsg.GetPayloadHashtable(), "uin");
			
			Hashtable dataHashtable = null;
			
			// On failure the play-back set keeps its previous ids and the coroutine gets null
			// data.
			if (succ == 0) {
				NetonMsg responseMsg = talk.GetResponseMsg();
				Hashtable responsePayload = responseMsg.GetPayloadHashtable();
				dataHashtable = responsePayload["data"] as Hashtable;
				
				requestMsg = talk.GetRequestMsg();
				Hashtable requestPayload = requestMsg.GetPayloadHashtable();
				
				mCanPlayBackBattleIdSet.Clear ();
				ArrayList latestBattleIdList = dataHashtable.LoadArrayList("latest_battle_id_list");
				if ( latestBattleIdList != null && latestBattleIdList.Count > 0)
				{
					for (int i = 0; i < latestBattleIdList.Count; i++) {
						// ToString makes the ids comparable with the string battleId of each
						// parsed log.
						mCanPlayBackBattleIdSet.Add (latestBattleIdList[i].ToString());
					}
				}
			}
			
			CoroutineUtil.Instance.StartCoroutine (LoadAttackBattleLogData(dataHashtable, mailboxOwnerUin, mCanPlayBackBattleIdSet, false));
		}
		
		private void OnRequestAttackBattleLogListTimeout(NetonTalk talk)
		{
			mCanPlayBackBattleIdSet.Clear();
			
			// when first request mail timeout, load local mailbox
			NetonMsg requestMsg = talk.GetRequestMsg();			
			int uin = Utils.Utils.LoadInt(requestMsg.GetPayloadHashtable(), "uin");
			
			Hashtable dataHashtable = null;
			// forTimeout true makes the coroutine run the timeout callback; with the set just
			// cleared, no loaded log is playable.
			CoroutineUtil.Instance.StartCoroutine (LoadAttackBattleLogData(dataHashtable, uin, mCanPlayBackBattleIdSet, true));
		}
		
		/// <summary>
		/// Server entries are kept whatever their age and only non-hashtable items are dropped;
		/// local entries are kept only within LOG_MAX_LIFETIME_IN_SECONDS. The merged list is then
		/// sorted with LogItemTimestampComparer and cut to its first MAX_LOG_ITEMS_COUNT items.
		/// </summary>
		private ArrayList MergeBattleLogRawArrayList(ArrayList localLogsLoadFromPersistence, ArrayList newLogsRetrievedFromServer)
		{
			// merge logs newly retrieved from server and logs associated with specified uin, and reorder it by timestamp
			ArrayList mergedRawArrayList = new ArrayList();

			if(newLogsRetrievedFromServer != null)
			{
				// merge new logs
				for (int i = 0; i < newLogsRetrievedFromServer.Count; i++) {
					// check whether this unknown item is a valid hashtable or not
					Hashtable newRetrievedLogItem = newLogsRetrievedFromServer[i] as Hashtable;
					if( newRetrievedLogItem != null )
					{
						// add this battle log to the final list first in all cases
						mergedRawArrayList.Add(newLogsRetrievedFromServer[i]);
					}
				}
			}
			
			for(int i=0; i<localLogsLoadFromPersistence.Count; i++)
			{
				// check whether this unknown item is a valid hashtable or not
				Hashtable localLogItem = localLogsLoadFromPersistence[i] as Hashtable;
				if( localLogItem != null )
				{
					// we have to clean out the those outdated logs whatever they are newly loaded from local database or newly retrieved from server
					int logTimestamp = localLogItem.LoadInt("timestamp");
					long currentTimestampInSeconds = TimeUtils.GetTimeStamp();
					// With a current timestamp of 2,000,000 and a log timestamp of 700,000,
					// 1,300,000 seconds have passed, more than 1,209,600, so the log is dropped.
					long logPassedSeconds = currentTimestampInSeconds - logTimestamp;
					if( logPassedSeconds <= LOG_MAX_LIFETIME_IN_SECONDS )
					{
						mergedRawArrayList.Add(localLogsLoadFromPersistence[i]);
					}
				}
			}

			IComparer logItemComparer = new LogItemTimestampComparer();
			mergedRawArrayList.Sort(logItemComparer);

			// truncate the merged list to MAX_LOG_ITEMS_COUNT records
			if(mergedRawArrayList.Count > MAX_LOG_ITEMS_COUNT)
			{
				// RemoveRange takes a start index and a count, and this value is the count: with
				// 27 items, 7 are removed from index 20, leaving indices 0 to 19.
				int removeStartingIndex = mergedRawArrayList.Count - MAX_LOG_ITEMS_COUNT;
				mergedRawArrayList.RemoveRange(MAX_LOG_ITEMS_COUNT, removeStartingIndex);
			}

			return mergedRawArrayList;
		}
		
		/// <summary>
		/// The log file is persistentDataPath/BattleLogs/{uin}_battleLog.txt. The coroutine yields
		/// one frame before encoding, one before writing, and one after each parsed log, so
		/// mAttackBattleLogList fills over several frames and the stored callback runs only once
		/// every log is added.
		/// </summary>
		private IEnumerator LoadAttackBattleLogData(Hashtable dataHashtable, int uin, HashSet<string> canPlayBackBattleIdSet, bool forTimeout)
		{
			string battleLogsPersistentDirPath =  CreatDirectory(PersistentDataPath, "BattleLogs");
			string playerAttackLogsPersistentFileName = String.Format("{0}_battleLog", uin);
				
			ArrayList newAttackLogsArrayListLoadFromServer = dataHashtable.LoadArrayList("mail");
			if( newAttackLogsArrayListLoadFromServer == null )
			{
				newAttackLogsArrayListLoadFromServer = new ArrayList();
			}
			
			// merge to the local data
			ArrayList mergedAttackLogs = new ArrayList();
			
			// check local persistency immediately after the initial invoking of this method (regardless of timeout or response received)
			// read from persistency
			string localBattleLogsText = ReadText(battleLogsPersistentDirPath, playerAttackLogsPersistentFileName);

			// When there is no local file, or its text does not decode to an array, the server
			// list is used as is, without the age filter, sort or truncation.
			if( ! string.IsNullOrEmpty(localBattleLogsText))
			{
				ArrayList anotherAttackLogs = UtilsJson.JsonDecode(localBattleLogsText) as ArrayList;
				if( anotherAttackLogs != null )
				{
					mergedAttackLogs = MergeBattleLogRawArrayList(anotherAttackLogs, newAttackLogsArrayListLoadFromServer);
				}
				else
				{
					mergedAttackLogs = newAttackLogsArrayListLoadFromServer;
				}
			}
			else
			{
				// no precondition to execute merging process
				mergedAttackLogs = newAttackLogsArrayListLoadFromServer;
			}

			yield return null;
            
			// save merged data to persistency
			string mergedAttackLogsJsonString = UtilsJson.JsonEncode(mergedAttackLogs);

			yield return null;

			// The file is overwritten with the merged list, so the next call merges against what
			// is saved now.
			WriteText(battleLogsPersistentDirPath, playerAttackLogsPersistentFileName, mergedAttackLogsJsonString);
			
			// create BattleLogInfo objects
			mAttackBattleLogList.Clear();
			foreach(Hashtable battleAttackLogInfoHashtableItem in mergedAttackLogs)
			{
				BattleLogInfo battleLogInfo = BattleLogInfo.Parse(battleAttackLogInfoHashtableItem);
				if(battleLogInfo != null)
				{
					// set canPlayBack property for all log items
					if( canPlayBackBattleIdSet.Contains(battleLogInfo.battleId) )
					{
						battleLogInfo.canPlayBack = true;
					}
					else
					{
						battleLogInfo.canPlayBack = false;
					}
					
					mAttackBattleLogList.Add(battleLogInfo);
					
					yield return null;
				}
			}
			
			if (forTimeout) {
				if (mOnRequestAttackBattleLogListTimeout != null) {
					mOnRequestAttackBattleLogListTimeout();
				}
			}
			else
			{
				if(mOnRequestAttackBattleLogListResponse != null)
				{
					mOnRequestAttackBattleLogListResponse();
				}
			}
		}
		
		// write text to local file
		void WriteText(string path, string fileName, string content)
		{
			try
			{
				// File.CreateText replaces any existing file; on any failure an alert is shown and
				// the exception is rethrown, which ends the coroutine that called it.
				string fullFileNamePath = Path.Combine(path, string.Format("{0}.txt", fileName));
				
				using(StreamWriter sw = File.CreateText(fullFileNamePath))
				{
					sw.WriteLine(content);
				}
			}
			catch (Exception)
			{
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, UIMessageBox.Showtip_WriteFileFail, UIMessageBox.Btn_Sure, null, null);
				
				throw;
			}
		}
		
		// read the text from local file
		string ReadText(string path, string fileName)
		{
			try
			{
				string fullFileNamePath = Path.Combine(path, string.Format("{0}.txt", fileName));
				
				if(!File.Exists(fullFileNamePath))
				{
					return null;
				}
				
				string str;
				
				using (StreamReader sr = File.OpenText(fullFileNamePath))
				{
					string input = null;
					StringBuilder sb = new StringBuilder();
					
					// Lines are joined without separators, so the newline WriteLine added is
					// dropped before JSON decoding; a missing file returns null instead.
					while ((input = sr.ReadLine()) != null) {
						sb.Append(input);
					}
					
					str = sb.ToString();
					
					return str;
				}
			}
			catch (Exception)
			{
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, UIMessageBox.Showtip_WriteFileFail, UIMessageBox.Btn_Sure, null, null);
				throw;
			}
		}
		
		// create a directory under the persistence path
		public string CreatDirectory(string parentDirPath, string dirName)
		{
			try
			{
				// Creates the directory only when absent and returns its full path; failures show
				// the same alert and rethrow.
				string fullDirPath = Path.Combine(parentDirPath, dirName);           
				
				if (!Directory.Exists(fullDirPath)) 
				{
					Directory.CreateDirectory(fullDirPath);
				}           
				
				return fullDirPath;
			}
			catch(Exception)
			{
				
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, UIMessageBox.Showtip_WriteFileFail, UIMessageBox.Btn_Sure, null, null);				
				throw;
			}
		}
		
		////
		// mailbox logs
		//

		public List<Mail> MailList
		{
			get
			{
				return mMailList;
			}
		}
		
		OnRequestInboxResponseCallback mOnRequestInboxResponse;
		
		public delegate void OnRequestInboxResponseCallback();
		/// <summary>
		/// RequestInboxListResponse runs the stored callback after the list is rebuilt, and not at
		/// all when the response fails.
		/// </summary>
		public void RequestInboxInfo(OnRequestInboxResponseCallback onRequestInboxResponse)
		{
			mOnRequestInboxResponse = onRequestInboxResponse;
			RequestInbox();
		}

		void RequestInbox() 
		{
			Hashtable data = NetonUtils.CreatePayloadWithCommonParams();
			data.Add("mail_type", (int)MailCategory.Inbox);
			data.Add("language", MyLocalization.Language);
			NetonMsgMailbox msg = new NetonMsgMailbox(data);
			NetonUtils.SendNetonMsg(msg, RequestInboxListResponse);
		}

		void RequestInboxListResponse(NetonTalk talk)
		{
			int succ = UIUtils.CheckResponseSucc(talk);

			if(succ != 0)
			{
                return;
			}

			NetonMsg responseMsg = talk.GetResponseMsg();
			Hashtable responsePayload = responseMsg.GetPayloadHashtable();
			
			Hashtable dataHashtable = responsePayload["data"] as Hashtable;

			LoadInboxInfo(dataHashtable);

			if(mOnRequestInboxResponse != null)
			{
				mOnRequestInboxResponse();
			}
		}

		private void LoadInboxInfo(Hashtable data)
		{
			// Cleared first, so a missing or empty mail array leaves an empty list; entries whose
			// feed type Mail.Parse does not know are skipped.
			mMailList.Clear();

			ArrayList inboxInfoListArray = data["mail"] as ArrayList;
			if(inboxInfoListArray == null || inboxInfoListArray.Count == 0)
			{
				return ;
			}
			
			foreach (Hashtable mailTable in inboxInfoListArray) 
			{
                Mail mailInfo = Mail.Parse(mailTable);
				if(mailInfo != null)
				{
					mMailList.Add(mailInfo);
                }
			}
		}
		
		////
		// notice data (global)
		public List<MailNoticeData> GetNoticeDataList()
		{
			return mNoticeDataList;
		}
		
		public void RequestNoticeMessage(Action callback)
		{
			// The callback is a public field and is reset to null after it runs, so each request
			// fires it at most once; it is not run when the response fails.
			mGetNoticeFinishCallback = callback;
			Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
			payload.Add("language", MyLocalization.Language);
			NetonMsgGetNotice msg = new NetonMsgGetNotice(payload);
			NetonUtils.SendNetonMsg(msg, ResponseGetNoticeMessage);
		}
		
		public Action mGetNoticeFinishCallback;
		
		void ResponseGetNoticeMessage(NetonTalk talk)
		{
			int succ = UIUtils.CheckResponseSucc (talk);
			if (succ != 0) {
				return;
			}
			
			NetonMsg responseMsg = talk.GetResponseMsg ();
			Hashtable payload = responseMsg.GetPayloadHashtable ();
			Hashtable data = payload.LoadHashtable("data");
			bool isHaveNotice = data.LoadBool ("is_have_notice");
			
			mNoticeDataList.Clear ();
			// PlayerPrefs key per local player; it stores the latest notice receive time seen,
			// which decides which notices count as new.
			string playerPrefsKeyForNotice = string.Format("{0}_Notice", ShareData.Instance.LocalPlayer.Uin);
			
			if (!isHaveNotice) 
			{
				if(mGetNoticeFinishCallback != null )
				{
					mGetNoticeFinishCallback();
					mGetNoticeFinishCallback = null;
				}

				// no notices till now
				// create a default timestamp value of noticeTime item in MyMessageDot instance
				if( ! PlayerPrefs.HasKey(playerPrefsKeyForNotice) )
				{
					// create a default initial one
					PlayerPrefs.SetInt(playerPrefsKeyForNotice, ShareData.Instance.LocalPlayer.MyMessageDot.noticeTime);
					PlayerPrefs.Save();
				}
				 
				return;
			}
			
			// parse data
			var noticeList = data["notice_list"] as ArrayList;
			if (noticeList == null || noticeList.Count == 0) {
				if(mGetNoticeFinishCallback != null )
				{
					mGetNoticeFinishCallback();
					mGetNoticeFinishCallback = null;
				}

				return;
			}
			
			foreach (Hashtable noticeDataTable in noticeList) 
			{
				MailNoticeData noticeData = new MailNoticeData();
				noticeData.Load (noticeDataTable);

				// With a stored value of 100, a notice received at 150 is new and one at 100 is
				// not; when the key is missing PlayerPrefs.GetInt returns 0, so any positive
				// receive time counts as new.
				if(noticeData.recvTime > PlayerPrefs.GetInt(playerPrefsKeyForNotice))
				{
					noticeData.isNew = true;
				}
				else
				{
					noticeData.isNew = false;
				}
				mNoticeDataList.Add (noticeData);
			}

			// Only the first notice's receive time is compared, taking it as the newest: stored
			// 100 and first notice 150 store 150, while first notice 90 leaves 100.
			if( PlayerPrefs.HasKey(playerPrefsKeyForNotice) )
			{
				// notice the messageDot item's noticeTime property
				if(mNoticeDataList[0].recvTime > PlayerPrefs.GetInt(playerPrefsKeyForNotice) )
				{
					PlayerPrefs.SetInt(playerPrefsKeyForNotice, mNoticeDataList[0].recvTime);
				}
			}
			else
			{
				PlayerPrefs.SetInt(playerPrefsKeyForNotice, mNoticeDataList[0].recvTime);
			}
			
			PlayerPrefs.Save();

			if(mGetNoticeFinishCallback != null )
			{
				mGetNoticeFinishCallback();
				mGetNoticeFinishCallback = null;
			}
		}
	}
}
