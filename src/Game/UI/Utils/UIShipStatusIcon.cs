/*
 * Drives a floating, clickable status icon over a ship that shows its unlock or upgrade state.
 * Setting ShipStatus picks the sprite for the state, turns the button on, and either restarts or
 * pauses the DOTween animations cached in Awake; None hides the button. CreateShipStatusIcon
 * instantiates the prefab under FloatInfoPanel and assigns the follow target and ship. Start then
 * calls Follow once, and the forward flag from followPosition enables or disables the button.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    public class UIShipStatusIcon : MonoBehaviour
    {
        public enum EnumShipStatus
        {
            None,
            UnableUnlock,
            WaitForUnlock,
            NotEnoughMineral,
            EnoughMineral,
            CanUpgrade
        }

        public const string ICON_UNABLE_UNLOCK = "img_unable_unlock";
        public const string ICON_WAIT_FOR_UNLOCK = "img_wait_unlock";
        public const string ICON_NOT_ENOUGH_MINERAL = "img_not_enough_crystal";
        public const string ICON_ENOUGH_MINERAL = "img_enough_crystal";
        public const string ICON_CAN_UPGRADE = "img_can_upgrade";
        public UIButton spriteIcon;
        
        public Transform FollowTarget
        {
            get { return followPosition._targetTransform; }
            set { followPosition._targetTransform = value; }
        }

        public UIFollowPosition followPosition;
        /// <summary>
        /// Tween components found on the spriteIcon object in Awake. Both the start and stop loops
        /// read this array, so Awake must have run before either is called.
        /// </summary>
        private DG.Tweening.DOTweenAnimation[] mDOTweenAnimations;
        public ShipComponent ShipComponent;

        private EnumShipStatus
            mShipStatus;

        /// <summary>
        /// Shared loop counter for the two tween loops, reset to 0 at the start of each.
        /// </summary>
        private int mTempIndex;

        public EnumShipStatus ShipStatus
        {
            get { return mShipStatus; }
            set
            {
                // Re-assigning the current status does nothing. The field starts at None, so
                // assigning None before any other status leaves the button as the prefab set it.
                if (mShipStatus == value)
                {
                    return;
                }
                mShipStatus = value;
                if (mShipStatus != EnumShipStatus.None)
                {
                    spriteIcon.enabled = true;
                    // Clicking selects the ship through ShipComponent.ShipView, so ShipComponent
                    // must be set before the icon is clicked.
                    EventDelegate.Add(spriteIcon.onClick, ()=>{ ShipComponent.ShipView.OnShipSelected(); });
                    // EnoughMineral, WaitForUnlock and CanUpgrade restart the tweens.
                    // NotEnoughMineral and UnableUnlock pause them where they are.
                    switch (mShipStatus)
                    {
                        case EnumShipStatus.EnoughMineral:
                            spriteIcon.normalSprite = ICON_ENOUGH_MINERAL;
                            StartDOTweenAnimations();
                            break;
                        case EnumShipStatus.NotEnoughMineral:
                            spriteIcon.normalSprite = ICON_NOT_ENOUGH_MINERAL;
                            StopDOTweenAnimations();
                            break;
                        case EnumShipStatus.UnableUnlock:
                            spriteIcon.normalSprite = ICON_UNABLE_UNLOCK;
                            StopDOTweenAnimations();
                            break;
                        case EnumShipStatus.WaitForUnlock:
                            spriteIcon.normalSprite = ICON_WAIT_FOR_UNLOCK;
                            StartDOTweenAnimations();
                            break;
                        case EnumShipStatus.CanUpgrade:
                            spriteIcon.normalSprite = ICON_CAN_UPGRADE;
                            StartDOTweenAnimations();
                            break;
                        default:
                            spriteIcon.enabled = false;
                            break;
                    }
                }
                else
                {
                    spriteIcon.enabled = false;
                }
            }
        }

        private void Awake()
        {
            mDOTweenAnimations = spriteIcon.GetComponents<DG.Tweening.DOTweenAnimation>();
            followPosition.onForwardChanged += OnForwardChanged;
        }

        private void Start()
        {
            followPosition.Follow();
        }

        private void OnDestroy()
        {
            followPosition.onForwardChanged -= OnForwardChanged;
        }

        public void StartDOTweenAnimations()
        {
            mTempIndex = 0;
            while (mTempIndex < mDOTweenAnimations.Length)
            {
                mDOTweenAnimations[mTempIndex].DORestart(false);
                ++mTempIndex;
            }
        }

        public void StopDOTweenAnimations()
        {
            mTempIndex = 0;
            while (mTempIndex < mDOTweenAnimations.Length)
            {
                // Pausing keeps the tweens in place, so a later StartDOTweenAnimations can restart
                // them.
                mDOTweenAnimations[mTempIndex].DOPause();
                ++mTempIndex;
            }
        }

        private void OnForwardChanged(bool forward)
        {
            spriteIcon.enabled = forward;
        }   

        public static UIShipStatusIcon CreateShipStatusIcon(Transform followDummyPoint, ShipComponent shipComponent)
        {
            GameObject prefab = Resources.Load("UIPrefabs/other/UIShipStatusIcon") as GameObject;
            if (prefab != null)
            {
                GameObject obj = Instantiate(prefab) as GameObject;
                obj.layer = FloatInfoPanel.Instance.Layer;
                obj.transform.parent = FloatInfoPanel.Instance.transform;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                UIShipStatusIcon statusIcon = obj.GetComponent<UIShipStatusIcon>();
                // Only the target and ship are set here; no status is applied, so the icon keeps
                // its prefab look until ShipStatus is assigned.
                statusIcon.FollowTarget = followDummyPoint;
                statusIcon.ShipComponent = shipComponent;
                return statusIcon;
            }
            return null;
        }
    }
}
