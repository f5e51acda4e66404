using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Holds the label and icon for one rating reward; no logic of its own.
    /// </summary>
    public class RateRewardItem : MonoBehaviour
    {
        public UILabel rewardNum;
        public UISprite rewardIcon;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
