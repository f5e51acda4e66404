/*
 * Plays a short banner naming a skill being cast, tinted by caster side: the background scales up
 * vertically, the name is shown, the banner holds, then it scales back down. When the sequence
 * finishes, InitUI resets the scale and hides the label and this object.
 */
using DG.Tweening;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 此类负责显示正在释放buff的技能名字.
    /// 名字会淡入--暂停--淡出.
    /// </summary>
    public class UICastingActiveSkillNameControl : MonoBehaviour 
    {
        public const string LOCAL_PLAYER_CASTING_BG_SPRITE_NAME = "bg_casting_skill_name_blue";
        public const string RIVAL_PLAYER_CASTING_BG_SPRITE_NAME = "bg_casting_skill_name_red";

        public UISprite spriteBackground;
        public UILabel  labelSkillName;

        //库DOTween使用的时间节点队列
        private Sequence mTweenSequeue;

        #region MonoBehaviour
        
	    // Use this for initialization
	    void Start () 
        {
	     
	    }
        
        // Update is called once per frame
        void Update () 
        {
	     
	    }
        #endregion

        /// <summary>
        /// 显示正在释放的buff名字
        /// </summary>
        public void ShowCastingSkillName(string skillName,bool showLocalPlayerCastingSkill)
        {
            if(mTweenSequeue !=null && mTweenSequeue.IsPlaying())
            {
                // Kill(true) completes the old sequence first, so its completion callback InitUI
                // runs and resets the scale before the new banner starts; SetActive below then
                // reactivates the object.
                mTweenSequeue.Kill(true);
            }

            if (showLocalPlayerCastingSkill)
            {
                spriteBackground.spriteName = LOCAL_PLAYER_CASTING_BG_SPRITE_NAME;
                labelSkillName.color = new Color(180.0f / 255.0f,218.0f / 255.0f, 245.0f / 255.0f);
            }
            else
            {
                spriteBackground.spriteName = RIVAL_PLAYER_CASTING_BG_SPRITE_NAME;
                labelSkillName.color = new Color(255.0f / 255.0f, 204.0f / 255.0f, 204.0f / 255.0f);
            }

            labelSkillName.text = skillName;
            gameObject.SetActive(true);

            // Sequence: 0.2 s grow to full height, showing the label at the end, a 1.5 s hold,
            // then 0.2 s shrink; 1.9 s in all.
            mTweenSequeue = DOTween.Sequence();
            var DOScaleY = spriteBackground.transform.DOScaleY(1f, 0.2f)
                .SetEase(Ease.InExpo)
                .OnComplete(() =>
                                {
                                    //布局完成后显示文字
                                    labelSkillName.gameObject.SetActive(true);
                                });
            var DOScaleY_2 = spriteBackground.transform.DOScaleY(0f, 0.2f).SetEase(Ease.InCirc);
            mTweenSequeue.Append(DOScaleY);
            mTweenSequeue.AppendInterval(1.5f).OnComplete(() =>
                                {
                                    //布局完成后隐藏文字
                                    labelSkillName.gameObject.SetActive(false);
                                });
            mTweenSequeue.Append(DOScaleY_2);
            
            mTweenSequeue.SetAutoKill();
            mTweenSequeue.OnComplete(InitUI);

        }
        /// <summary>
        /// 初始化ui显示两层
        /// </summary>
        public void InitUI()
        {
            spriteBackground.gameObject.SetActive(true);
            // A Y scale of 0 collapses the background so the next DOScaleY(1f) grows it from
            // nothing.
            spriteBackground.gameObject.transform.localScale = new Vector3(1, 0, 1);
            labelSkillName.gameObject.SetActive(false);

            gameObject.SetActive(false);
        }
    }
}
