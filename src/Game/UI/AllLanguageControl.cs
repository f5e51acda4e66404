using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class AllLanguageControl : MonoBehaviour
    {
        /// <summary> 显示英文语言 </summary> 
        public UISprite English;
        /// <summary> 显示简体中文 </summary>
        public UISprite SimpleChinese;
        /// <summary> 显示法语 </summary>
        public UISprite French;
        /// <summary> 显示德语 </summary>
        public UISprite Germany;
        /// <summary> 显示西班牙语 </summary>
        public UISprite Spanish;
        /// <summary> 显示葡萄牙语 </summary>
        public UISprite Portuguese;
        /// <summary> 显示俄语 </summary>
        public UISprite Russia;
        /// <summary> 显示繁体中文 </summary>
        public UISprite TraditionChinese;
        /// <summary> 显示意大利语 </summary>
        public UISprite Italian;
        /// <summary> 显示泰语 </summary>
        public UISprite Thailand;
        /// <summary> 显示越南语 </summary>
        public UISprite Vietnamese;
        /// <summary> 显示日语 </summary>
        public UISprite Japanese;
        /// <summary> 显示荷兰语 </summary>
        public UISprite Netherlands;
        /// <summary> 显示韩语 </summary>
        public UISprite Korean;
        /// <summary> 显示印尼语 </summary>
        public UISprite Indonesia;

        private Color grayColor = new Color(0.7882353f, 0.7882353f, 0.7882353f, 1);

        private Dictionary<UISprite, string> languageItemDict = new Dictionary<UISprite, string>();

        void OnEnable()
        {
            if (languageItemDict != null)
            {
                // The dictionary is filled only on the first enable. Later enables just repaint
                // the highlight.
                if (languageItemDict.Count <= 0)
                {
                    // Add throws if two fields point to the same sprite or a field is null.
                    // Italian, Japanese, Netherlands and Korean are never added, so they are never
                    // repainted here.
                    languageItemDict.Add(English, "en");
                    languageItemDict.Add(SimpleChinese, "zh-Hans");
                    languageItemDict.Add(French, "fr");
                    languageItemDict.Add(Germany, "de");
                    languageItemDict.Add(Spanish, "es");
                    languageItemDict.Add(Portuguese, "pt");
                    languageItemDict.Add(Russia, "ru");
                    languageItemDict.Add(TraditionChinese, "zh-Hant");
                    languageItemDict.Add(Thailand, "th");
                    languageItemDict.Add(Vietnamese, "vi");
                    languageItemDict.Add(Indonesia, "id");
                }
                foreach (var i in languageItemDict)
                {
                    // The sprite whose code equals MyLocalization.Language, compared exactly, gets
                    // the selected background. All others get the unselected one.
                    if (MyLocalization.Language.Equals(i.Value))
                    {
                        SetItmeSpriteBg(i.Key, true);
                    }
                    else
                    {
                        SetItmeSpriteBg(i.Key);
                    }
                }
            }    
        }

        /// <summary> 切换 sprite 的背景图片   </summary>    
        /// <param name="languageSprite"></param>    
        /// <param name="IsMyself"> 是否为当前选中的语言 </param>
        void SetItmeSpriteBg(UISprite languageSprite, bool IsMyself = false)
        {
            languageSprite.spriteName = UIUtils.GetIsSelectSelfBgSpriteName(IsMyself);
        }
    }
}
