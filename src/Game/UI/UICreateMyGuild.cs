/*
 * Drives the create-guild form, where the player enters a name and description, picks a symbol, a
 * guild type and a trophy join condition, and then confirms. OnButtonCreateClick checks the name
 * and description locally and passes the coin cost to CommonLogic. CommonLogic's proceed delegate
 * sends an op 1 guild message with the form values. SendCreateGuildResponse loads the returned
 * data into the player's guild and requests full guild info. CallbackGuildInfoResponse then closes
 * the dialogs and pushes the guild screen.
 */
using System;
using System.Collections;
using System.Text;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ConfigData;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.UI
{	
	public class UICreateMyGuild : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Captured from the local player on each create click and filled in by
		/// SendCreateGuildResponse, so that handler depends on this assignment having happened
		/// first.
		/// </summary>
		Guild mMyGuild;

		public UILabel labelCostMoney;
		public UIInput inputFieldName;
		public UIInput inputFieldDescript;
		public UILabel labelGuildDes;
		public UILabel labelLimitType;
		public UILabel labelLimitTrophyNum;

		public UISprite spriteGuildIconBackground;
		public UISprite spriteGuildIconShade;
		public UISprite spriteGuildIconPattern;

		private int currentGuildType = 1;
		/// <summary>
		/// Trophy threshold. It steps by 200 below 1000 and by 100 from 1000 up to 4200.
		/// </summary>
		private int currentGuildJoinCondition;

		private GuildSymbol mGuildSymbol = GuildSymbol.DefaultSymbol;

		private string mGuildNameStr = string.Empty;

		/// <summary>
		/// The form resets each time it is shown. The type label and currentGuildType are
		/// both set to 1 here.
		/// </summary>
		private void OnEnable()
		{
			Init ();
		}

		private void OnDisable()
		{
			// Clearing both inputs here makes a reopened form start empty, because Init resets
			// only the cost, symbol, type and trophy fields.
			inputFieldName.value = null;
			inputFieldDescript.value = null;
		}

		private void Init()
		{
            labelCostMoney.text = ConfigData.ConfigData.Instance.creatGuildCostCoin.ToString();

			SetGuildSymbol (GuildSymbol.DefaultSymbol);
			currentGuildType = 1;
			labelLimitType.text = GuildUtils.GetGuildLimitTypeStr (currentGuildType);
			currentGuildJoinCondition = 0;
			labelLimitTrophyNum.text = currentGuildJoinCondition.ToString ();
			RefreshInfo();
		}

		public void RefreshInfo()
		{
            // The cost turns red only when it is strictly greater than the player's gold. Equal
            // gold keeps it white.
            if (ConfigData.ConfigData.Instance.creatGuildCostCoin > ShareData.Instance.LocalPlayer.Gold)
			{
				labelCostMoney.color = ColorUtils.red;
			}
			else
			{
				labelCostMoney.color = UnityEngine.Color.white;
			}
		}

		public void OnGuildUIInput_NameSubmit()
		{
			if ( inputFieldName.value != null )
			{
				LoggerSingleton<AppLogger>.Info ("_InputField_Name.value:" + inputFieldName.value);
			}

			inputFieldName.isSelected = false;
		}

		public void OnGuildUIInput_DescribeSubmit()
		{
			if ( labelGuildDes.text != null )
			{
				LoggerSingleton<AppLogger>.Info ("OnGuildUIInput_DescribeSubmit:" + labelGuildDes.text);
			}

			inputFieldDescript.isSelected = false;
		}

		public void OnButtonTypeRightClick()
		{
			// The right arrow steps the type 1→2→3→1.
			if ( currentGuildType < 3 )
			{
				currentGuildType++;
			}
			else if ( currentGuildType == 3 )
			{
				currentGuildType = 1;
			}

			labelLimitType.text = GuildUtils.GetGuildLimitTypeStr (currentGuildType);
		}

		public void OnButtonTypeLeftClick()
		{
			// The left arrow steps the type 3→2→1→3.
			if ( currentGuildType > 1 )
			{
				currentGuildType--;
			}
			else if ( currentGuildType == 1 )
			{
				currentGuildType = 3;
			}

			labelLimitType.text = GuildUtils.GetGuildLimitTypeStr (currentGuildType);
		}

		public void OnButtonCupRightClick()
		{
			// Steps up from 0 as 200, 400, 600, 800, 1000, then 1100, 1200 and so on. At 4200 the
			// guard fails, so the value and the label stay put.
			if ( currentGuildJoinCondition >= 0 && currentGuildJoinCondition < 4200 )
			{
				if ( currentGuildJoinCondition >= 1000 )
				{
					currentGuildJoinCondition += 100;
				}
				else
				{
					currentGuildJoinCondition += 200;
				}
				labelLimitTrophyNum.text = currentGuildJoinCondition.ToString ();
			}
		}

		public void OnButtonCupLeftClick()
		{
			// Mirrors the right arrow. Above 1000 it drops by 100, so 1100 goes to 1000. Below
			// that it drops by 200 down to 0, where the guard stops it.
			if ( currentGuildJoinCondition > 0 && currentGuildJoinCondition <= 4200 )
			{
				if ( currentGuildJoinCondition > 1000 )
				{
					currentGuildJoinCondition -= 100;
				}
				else
				{
					currentGuildJoinCondition -= 200;
				}
				labelLimitTrophyNum.text = currentGuildJoinCondition.ToString ();
			}
		}

        private void GoShopBuyGem()
        {
            UIMyShop.OpenShop(MyShopSubType.TYPE_GEM, false);
        }

		public void OnButtonCreateClick()
		{
			mMyGuild = ShareData.Instance.LocalPlayer.MyGuild;
			// Only the length checks use the trimmed name. The sensitive-word check, the emoji
			// check and the payload below all read the raw input value.
			mGuildNameStr = inputFieldName.value.Trim ();

			string tipStr = MyLocalization.GetString ("text_guildname_notnull");
			if ( string.IsNullOrEmpty (mGuildNameStr) )
			{
				tipStr = MyLocalization.GetString ("text_guildname_notnull");
				ShowPromptText (tipStr);
				return;
			}

			// Equal character and UTF-8 byte counts mean every character is single-byte, so names
			// of 2 to 16 characters are allowed. Any multi-byte character switches the limit to 2
			// to 8 characters. Example: a 10-letter Latin name passes, but a 10-character name
			// that contains one Chinese character has more bytes than characters and is rejected
			// as over 8.
			byte[] names = Encoding.UTF8.GetBytes (mGuildNameStr);
			if ( mGuildNameStr.Length == names.Length )
			{
				//添加的是单个字母的情况
				tipStr = MyLocalization.GetString ("text_setname_beyond16");
				if ( mGuildNameStr.Length < 2 )
				{
					tipStr = MyLocalization.GetString ("text_setname_under2");
					ShowPromptText (tipStr);
					return;
				}
				else if ( mGuildNameStr.Length > 16 )
				{
					tipStr = MyLocalization.GetString ("text_nameistoolong");
					ShowPromptText (tipStr);
					return;
				}
			}
			else
			{
				//添加的是中文情况
				tipStr = MyLocalization.GetString ("text_setname_beyond8");
				if ( mGuildNameStr.Length < 2 )
				{
					tipStr = MyLocalization.GetString ("text_setname_under2");
					ShowPromptText (tipStr);
					return;
				}
				else if ( mGuildNameStr.Length > 8 )
				{
					ShowPromptText (tipStr);
					return;
				}
			}

			if ( SensitiveWordMgr.Instance.Match (inputFieldName.value, SensitiveWordMgr.SensitiveWordLibraryType.Precision) )
			{
				ShowPromptText (MyLocalization.GetString ("text_contain_sensitiveword"));
				return;
			}
			if ( UIEmojiWrapper.ContainsEmoji ( inputFieldName.value))
			{
				ShowPromptText (MyLocalization.GetString ("text_contain_emojiword"));
				return;
			}
			// The description is read from the label, not from the input field.
			if ( SensitiveWordMgr.Instance.Match (labelGuildDes.text, SensitiveWordMgr.SensitiveWordLibraryType.Precision) )
			{
				ShowPromptText (MyLocalization.GetString ("text_contain_sensitiveword"));
				return;
			}
			
			// If the label still shows the localized placeholder, it is cleared so the placeholder
			// is not sent as the description.
			if ( labelGuildDes.text == MyLocalization.GetString ("text_pleaseinput") )
			{
				labelGuildDes.text = string.Empty;
			}

            // CommonLogic receives both delegates and decides which one runs. The first sends the
            // create request and reports the analytics event. The second opens the gem shop.
            CommonLogic.Instance.PerformActionCostCoin(ConfigData.ConfigData.Instance.creatGuildCostCoin, (UIPopupBoxBase.VoidDelegate)delegate
			{
				Hashtable eventDetailHashTable = NetonUtils.CreatePayloadWithCommonParams ();
				eventDetailHashTable.Add ("op", 1);
				eventDetailHashTable.Add ("guild_name", inputFieldName.value);
				// The symbol goes out as a JSON string, while the type and the join condition go
				// out as ints.
				eventDetailHashTable.Add ("guild_symbol", mGuildSymbol.ToJsonString ());
				eventDetailHashTable.Add ("guild_desc", labelGuildDes.text);
				eventDetailHashTable.Add ("guild_type", currentGuildType);
				eventDetailHashTable.Add ("guild_join_condition", currentGuildJoinCondition);
				NetonMsgGuild msgCreateGuild = new NetonMsgGuild (eventDetailHashTable);
				NetonUtils.SendNetonMsg (msgCreateGuild, (NetonTalk.OnResponseDelegateExternal)SendCreateGuildResponse);

                //EventAnalysis
                CostStruct costDetail = new CostStruct();
                costDetail.Gold = ConfigData.ConfigData.Instance.creatGuildCostCoin;
                SDKBridge.Instance.OnEventGuildCreate(inputFieldName.value, costDetail);
			}, (UIPopupBoxBase.VoidDelegate)GoShopBuyGem);
		}

		private void ShowPromptText(string promptText)
		{
			Telnenex.SailCraft.UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (
				promptText, UnityEngine.Vector3.zero,
				ColorUtils.red, true);
		}

		private void SendCreateGuildResponse(NetonTalk talk)
		{
			// A negative check result ends handling here, and nothing on the form changes.
			if ( UIUtils.CheckResponseSucc (talk) < 0 ) 
			{
				return;
			}

			NetonMsgGuild msgResponse = talk.GetResponseMsg () as NetonMsgGuild;
			Hashtable responsePayload = msgResponse.GetPayloadHashtable ();
			Hashtable response_data = responsePayload ["data"] as Hashtable;
			// Writes into the guild object captured in OnButtonCreateClick.
			mMyGuild.LoadBaseInfo (response_data);

			// Without a guild id, no info request is sent and the guild screen is never pushed.
			// The membership event below still fires.
			if ( mMyGuild.GuildId != null )
			{
				GuildUtils.RequesetGuildInfo (mMyGuild.GuildId, CallbackGuildInfoResponse);
			}

			if ( ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange != null)
			{
				ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange ();
			}
		}

		private void CallbackGuildInfoResponse()
		{
            // Runs as the guild-info callback, so the screen switch waits until full guild info
            // has arrived.
            Dialog.UIDialogManager.Instance.CloseAllDialog();
			UIPopMenu_Personal.Close ();
			UIMgr.Instance.Push ("UIGuild", null, false, null);
		}

		public void OnButtonBrowesClick()
		{
			UISetGuildSymbol.Open (mGuildSymbol);
		}

		public void SetGuildSymbol(GuildSymbol guildSymbol)
		{
			// Stores the symbol for the create payload and shows its three layers on the preview
			// sprites.
			mGuildSymbol = guildSymbol;
			spriteGuildIconBackground.spriteName = guildSymbol.background;
			spriteGuildIconShade.spriteName = guildSymbol.shade;
			spriteGuildIconPattern.spriteName = guildSymbol.pattern;
		}
	}

}
