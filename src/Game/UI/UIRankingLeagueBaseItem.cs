/*
 * Base component for league list rows, holding their panel, item number, data index, collider and
 * background. Awake caches the BoxCollider and Start resets the scale to 1. Visibility means the
 * panel can see itemBackground: verifyVisibility returns that test, while CheckVisibilty stores it
 * in isVisible, which starts true.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using Telnenex.SailCraft;
    using Telnenex.SailCraft.Game.Common;
    using UnityEngine;

    public class UIRankingLeagueBaseItem : MonoBehaviour
    {
        public UIPanel panel;
        public int itemNumber;
        public int itemDataIndex;
        public BoxCollider ItemBoxCollider;
        public UISprite itemBackground;
        protected bool isVisible = true;
        protected void Awake()
        {
            this.ItemBoxCollider = base.GetComponent<BoxCollider>();
        }

        protected void Start()
        {
            base.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        protected void Update()
        {
        }

        public bool verifyVisibility()
        {
            return this.panel.IsVisible(this.itemBackground);
        }

        protected void CheckVisibilty()
        {
            bool flag = this.panel.IsVisible(this.itemBackground);
            if (flag != this.isVisible)
            {
                this.isVisible = flag;
            }
        }
    }
}
