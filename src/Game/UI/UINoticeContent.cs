/*
 * Fills one notice entry from MailNoticeData, and opens the stored hyperlink when the more-info
 * button is clicked.
 */
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.MailBox;
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	public class UINoticeContent : MonoBehaviour
	{
		public UISprite spriteNew;

		public UILabel labelTitle;

		public UILabel labelContent;

		public UILabel labelTime;

		public UISprite spriteImge;

		public UIButton btnMoreInfo;

		public UISprite spriteBg;

		private MailNoticeData mNoticeData;

		/// <summary>
		/// A null or empty hyperlink hides the more-info button and sets the background height to
		/// 373; otherwise the button is shown and the height is 450. The image and send time are
		/// set only when the notice atlas loaded from the asset bundle has a UIAtlas.
		/// </summary>
		public void SetData(MailNoticeData data)
		{
			this.mNoticeData = data;
			if (data.hyperlink == null || string.Equals(data.hyperlink, string.Empty))
			{
				this.spriteBg.height = 373;
				this.btnMoreInfo.gameObject.SetActive(false);
			}
			else
			{
				this.spriteBg.height = 450;
				this.btnMoreInfo.gameObject.SetActive(true);
			}
			if (data.isNew)
			{
				this.spriteNew.gameObject.SetActive(true);
			}
			else
			{
				this.spriteNew.gameObject.SetActive(false);
			}
			this.labelTitle.text = data.title;
			this.labelContent.text = data.content;
			if (AssetBundleUtils.Load<GameObject>("noticeimg.assetbundle", "notice_img_atlas", false).GetComponent<UIAtlas>() != null)
			{
				this.spriteImge.atlas = AssetBundleUtils.Load<GameObject>("noticeimg.assetbundle", "notice_img_atlas", false).GetComponent<UIAtlas>();
				this.spriteImge.spriteName = data.img;
				this.labelTime.text = data.sendTime;
			}
		}

		/// <summary>
		/// Opens the hyperlink that SetData stored, so SetData must run first.
		/// </summary>
		public void OnButtonClick()
		{
			LoggerSingleton<AppLogger>.Info("mNoticeData.hyperlink" + this.mNoticeData.hyperlink, new object[0]);
			Application.OpenURL(this.mNoticeData.hyperlink);
		}
	}
}
