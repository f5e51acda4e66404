/*
 * Shows a top-layer banner with the new player level through a lazily created singleton. It scales
 * and fades the panel in, pulses the level number, holds, fades out, then resets and deactivates
 * itself. SetData starts the chain, and InitUI at its end restores the start state for the next
 * call.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIPlayerUpgradeTitleCtrl : MonoBehaviour
    {
        private static UIPlayerUpgradeTitleCtrl instance = null;

        [SerializeField]
        public UILabel labelText;

        [SerializeField]
        public Transform transformPlayerUpdate;

        [SerializeField]
        public UIPanel uiPanel;

        public static UIPlayerUpgradeTitleCtrl Instance
        {
            get
            {
                // Created on first access from a Resources prefab under the UI root; if the prefab
                // is missing, this returns null.
                if (instance == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("UIPrefabs/other/UIPlayerUpgradeTitle");
                    if (prefab != null)
                    {
                        GameObject objInstantiate = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab.gameObject);
                        instance = objInstantiate.gameObject.transform.GetComponent<UIPlayerUpgradeTitleCtrl>();
                    }
                }

                return instance;
            }
        }

        public void SetData(int level)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            labelText.text = level.ToString();

            TransformDoAlpha();
        }
        private void InitUI()
        {
            transformPlayerUpdate.localScale = new Vector3(2, 2, 2);
            transformPlayerUpdate.GetComponent<UIPanel>().alpha = 0;
            gameObject.SetActive(false);
        }
        private void PlayeLevelScaleAnimation()
        {
            LevelDoScale();
        }
        private Tween LevelDoScale()
        {
            var sequence = DOTween.Sequence();
            var scale1 = labelText.transform.DOScale(new Vector3(1.8f, 1.8f, 1.8f), 0.5f).SetEase(Ease.OutQuart);
            var scale2 = labelText.transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetEase(Ease.InQuart);
            var a = DOTween.To(() => { return uiPanel.alpha; }, x => uiPanel.alpha = x, 0, 0.5f);
            // The label grows to 1.8 over 0.5 s and shrinks back over 0.5 s. After a 3 s wait, the
            // panel fades over 0.5 s before InitUI hides it, about 4.5 s after this sequence
            // starts.
            sequence.Append(scale1).Append(scale2).AppendInterval(3f).Append(a).SetAutoKill().OnComplete(InitUI);
            return sequence;
        }
        private Tween TransformDoAlpha()
        {
            var sequence = DOTween.Sequence();
            var scale = transformPlayerUpdate.DOScale(new Vector3(1f, 1f, 1f), 0.2f).SetEase(Ease.OutQuart);
            var alpha = DOTween.To(() => { return uiPanel.alpha; }, x => uiPanel.alpha = x, 1, 0.2f);
            // Join runs the 0.2 s fade-in in parallel with the scale down to 1 instead of after
            // it; the pulse starts only when both end.
            sequence.Append(scale).Join(alpha).OnComplete(PlayeLevelScaleAnimation).SetAutoKill();
            return sequence;
        }
    }
}
