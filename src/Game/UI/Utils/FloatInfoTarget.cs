/*
 * Attaches to a world object and owns the floating label (UIFloatInfo) that follows it. Offset,
 * MinScale and MaxScale read from the label once it exists and otherwise from the serialized
 * fields, and their setters write both. The Show methods create the label on the first call and
 * afterwards reuse and re-show it; the battle ship variant first replaces a label of another kind.
 * The label is hidden on Awake and OnDisable, refreshed from the stored settings on later enables,
 * and destroyed with this component.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.ShipModels;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    public class FloatInfoTarget : MonoBehaviour
    {
        [SerializeField]
        private UIFloatInfo mUIFloatInfo;
        public UIFloatInfo FloatInfo
        {
            get { return mUIFloatInfo; }
            set { mUIFloatInfo = value; }
        }

        [SerializeField]
        private Vector3 mOffset;

        /// <summary>
        /// Reads the label's value when there is one; the setter updates mOffset first so
        /// ReinitFloatTitle can reapply it later.
        /// </summary>
        public Vector3 Offset
        {
            get
            {
                if (mUIFloatInfo != null)
                {
                    return mUIFloatInfo.TargetOffset;
                }
                return mOffset;
            }
            set
            {
                mOffset = value;
                if (mUIFloatInfo != null)
                {
                    mUIFloatInfo.TargetOffset = mOffset;
                }
            }
        }

        [SerializeField]
        private float mMinScale = 0.7f;

        public float MinScale
        {
            get
            {
                if (FloatInfo != null) return FloatInfo.MinScale;

                return mMinScale;
            }
            set
            {
                mMinScale = value;
                if (FloatInfo != null) FloatInfo.MinScale = value;
            }
        }

        [SerializeField]
        private float mMaxScale = 1.2f;

        public float MaxScale
        {
            get
            {
                if (FloatInfo != null) return FloatInfo.MaxScale;

                return mMaxScale;
            }
            set
            {
                mMaxScale = value;
                if (FloatInfo != null) FloatInfo.MaxScale = value;
            }
        }

        /// <summary>
        /// False while no label has been created.
        /// </summary>
        public bool Visible
        {
            get
            {
                if (mUIFloatInfo != null)
                {
                    return mUIFloatInfo.gameObject.activeSelf;
                }
                return false;
            }
        }

        /// <summary>
        /// Set in Start so that the first OnEnable, which runs before Start, skips the reinit.
        /// </summary>
        private bool mStarted = false;

        private Transform mTarget;
        /// <summary>
        /// Falls back to this object's own transform when unset or set to null. Assigning the
        /// current value returns early without touching the label.
        /// </summary>
        public Transform Target
        {
            get
            {
                if (mTarget == null) mTarget = transform;
                return mTarget;
            }
            set
            {
                if (mTarget == value)
                {
                    return;
                }

                mTarget = value;
                if (value == null)
                {
                    mTarget = transform;
                }

                if (mUIFloatInfo != null)
                {
                    mUIFloatInfo.Target = mTarget;
                }
            }
        }

        /// <summary>
        /// A label assigned in the serialized field starts hidden.
        /// </summary>
        void Awake()
        {
            HideFloatTitle();
        }

        /// <summary>
        /// On re-enable the stored settings are pushed back to the label, but it stays hidden from
        /// OnDisable until ShowFloatTitle or a Show method is called.
        /// </summary>
        void OnEnable()
        {
            if (mStarted)
            {
                ReinitFloatTitle();
            }
        }

        void Start()
        {
            mStarted = true;
        }

        void OnDisable()
        {
            SetFloatTitleVisible(false);
        }

        /// <summary>
        /// The label lives in a separate object, so it is destroyed together with this component.
        /// </summary>
        public void OnDestroy()
        {
            if (mUIFloatInfo != null)
                Destroy(mUIFloatInfo.gameObject);
        }

        /// <summary>
        /// Reapplies the locally stored scale, target and offset rather than the label's own
        /// current values.
        /// </summary>
        private void ReinitFloatTitle()
        {
            if (mUIFloatInfo != null)
            {
                mUIFloatInfo.MinScale = mMinScale;
                mUIFloatInfo.MaxScale = mMaxScale;
                mUIFloatInfo.Target = Target;
                mUIFloatInfo.TargetOffset = mOffset;
            }
        }

        /// <summary>
        /// 显示公用的浮动信息
        /// </summary>
        public void ShowCommonFloatInfo(Vector3 offset, float minScale, float maxScale, string title, string subTitle,
                        Color titleColor, Color subTitleColor,
                        string spriteNameTitleBackground = "", string spriteNameSubTitleBackground = "")
        {
            // Stored locally so ReinitFloatTitle can reapply them after the object is disabled and
            // enabled again.
            mOffset = offset;
            mMinScale = minScale;
            mMaxScale = maxScale;

            if (mUIFloatInfo == null)
            {
                mUIFloatInfo = UIFloatInfo.CreateFloatUI(Target, offset, title, subTitle, titleColor, subTitleColor,
                            spriteNameTitleBackground, spriteNameSubTitleBackground);
            }
            else
            {
                // A reused label is shown again and gets a new title, subtitle and title color;
                // its subtitle color and background sprites stay as they were at creation.
                SetFloatTitleVisible(true);

                mUIFloatInfo.Title = title;
                mUIFloatInfo.SubTitle = subTitle;
                mUIFloatInfo.TitleColor = titleColor;
            }

            mUIFloatInfo.MinScale = mMinScale;
            mUIFloatInfo.MaxScale = mMaxScale;
            mUIFloatInfo.Target = Target;
            mUIFloatInfo.TargetOffset = mOffset;
        }

        /// <summary>
        /// 显示战舰的浮动信息
        /// </summary>
        public void ShowBattleShipFloatInfo(Vector3 offset, float minScale, float maxScale, BattleShipModel battleShipModel,
                                             UIBattleShipFloatInfo.ViewMode viewMode, int gainCardsCount, bool firstGainBattleShip)
        {
            mOffset = offset;
            mMinScale = minScale;
            mMaxScale = maxScale;

            // A pooled ship can come back with the common label another view gave it (the rival
            // lineup's titles); it makes way for a battle ship label.
            if (mUIFloatInfo != null && !(mUIFloatInfo is UIBattleShipFloatInfo))
            {
                Destroy(mUIFloatInfo.gameObject);
                mUIFloatInfo = null;
            }

            if (mUIFloatInfo == null)
            {
                mUIFloatInfo = UIBattleShipFloatInfo.CreateBattleShipFloatInfo(Target, offset, battleShipModel,
                        viewMode, gainCardsCount, firstGainBattleShip);
            }
            else
            {
                // After the check above, any remaining label is a UIBattleShipFloatInfo; it is
                // shown again and its data is replaced in place through the as-cast below.
                SetFloatTitleVisible(true);

                (mUIFloatInfo as UIBattleShipFloatInfo).SetData(Target, offset, battleShipModel, viewMode, gainCardsCount, firstGainBattleShip);
            }

            // These settings are applied to both new and reused labels and override whatever the
            // creation call set.
            mUIFloatInfo.MinScale = mMinScale;
            mUIFloatInfo.MaxScale = mMaxScale;
            mUIFloatInfo.Target = Target;
            mUIFloatInfo.TargetOffset = mOffset;
        }

        /// <summary>
        /// Does nothing without a label or when the label is a common one.
        /// </summary>
        public void RefreshBattleShipFloatInfo()
        {
            if (mUIFloatInfo != null && mUIFloatInfo is UIBattleShipFloatInfo)
            {
                UIBattleShipFloatInfo float_info = mUIFloatInfo as UIBattleShipFloatInfo;
                float_info.RefreshBattleShipFloatInfo();
            }
        }

        public void ShowFloatTitle()
        {
            SetFloatTitleVisible(true);
        }

        public void HideFloatTitle()
        {
            SetFloatTitleVisible(false);
        }

        /// <summary>
        /// No-op without a label; SetActive is called only when the state actually changes.
        /// </summary>
        public void SetFloatTitleVisible(bool visible)
        {
            if (mUIFloatInfo != null)
            {
                if (mUIFloatInfo.gameObject.activeSelf != visible)
                {
                    mUIFloatInfo.gameObject.SetActive(visible);
                }
            }
        }

        /// <summary>
        /// Returns null for a null object, otherwise the existing FloatInfoTarget on it or a newly
        /// added one.
        /// </summary>
        public static FloatInfoTarget Get(GameObject go)
        {
            if (go == null) return null;
            FloatInfoTarget fltc = NGUITools.AddMissingComponent<FloatInfoTarget>(go);
            return fltc;
        }
    }
}
