/*
 * Base for rows of an infinite list. It keeps the row's index and data type, and reports to its
 * UIInfiniteListPopulator when the row scrolls out of the panel's view. Subclasses fill the row in
 * SetData.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game
{
    public abstract class UIInfiniteListItemPrefabBaseCtrl : MonoBehaviour
    {
        public UIPanel panel;
        public UIInfiniteListPopulator listPopulator;
        public int itemNumber;
        public int itemDataIndex;
        public BoxCollider ItemBoxCollider;
        public UIWidget itemBackground;

        /// <summary>
        /// Starts true; CheckVisibilty acts only when the panel's answer differs from this value.
        /// </summary>
        protected bool isVisible = true;

        public int DataType;

        //为每个itemBA设置类型信息
        public void SetDataType(int dataType)
        {
            DataType = dataType;
        }

        protected virtual void Awake()
        {
            ItemBoxCollider = GetComponent<BoxCollider>();
        }

        protected virtual void Start()
        {
            transform.localScale = new Vector3(1f, 1f, 1f);
        }

        protected virtual void Update()
        {
            if (listPopulator != null)
            {
                // Visibility is checked only while the list has vertical momentum, so a still list
                // runs no checks.
                if (Mathf.Abs(listPopulator.DraggablePanel.currentMomentum.y) > 0f)
                {
                    CheckVisibilty();
                }
            }
        }

        /// <summary>
        /// One-off query that leaves isVisible untouched.
        /// </summary>
        public bool verifyVisibility()
        {
            return panel.IsVisible(itemBackground);
        }

        protected void CheckVisibilty()
        {
            bool tempVisible = panel.IsVisible(itemBackground);
            if (tempVisible != isVisible)
            {
                isVisible = tempVisible;
                // Only a change to hidden is reported, by running the populator's ItemIsInvisible
                // coroutine with this row's itemNumber on this object.
                if (!isVisible)
                {
                    StartCoroutine(listPopulator.ItemIsInvisible(itemNumber));
                }
            }
        }

        public abstract void SetData(InfiniteListDataBase guildChatBase);
    }
}
