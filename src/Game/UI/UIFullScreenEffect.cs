/*
 * Shows full-screen blood and crack overlays by replaying NGUI alpha tweens on child widgets.
 * Callers reach one shared component through Instance, which creates it from a prefab under the UI
 * root and leaves it inactive until a Play method turns it on. Blood plays either a fixed number
 * of times through a coroutine or endlessly in ping-pong until StopBloodEffect. The
 * mBloodEffectLooping flag is shared by both blood paths, so an endless loop makes counted blood
 * playback end or never start.
 */
using UnityEngine;
using System.Collections;
using System;
using Object = UnityEngine.Object;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFullScreenEffect : MonoBehaviour
    {
        /// <summary>
        /// Shared component; cleared in OnDestroy so the next Instance access loads the prefab
        /// again.
        /// </summary>
        private static UIFullScreenEffect mInstance;

        private Transform mBloodEffectGroup;
        private Transform mCrackEffectGroup;

        private TweenAlpha mBloodEffect1;
        private TweenAlpha mBlookEffect2;

        private TweenAlpha mCrackEffect1;
        private TweenAlpha mCrackEffect2;

        private bool mBloodEffectLooping = false;

        public UIFullScreenEffect()
        {
        }

        public static UIFullScreenEffect Instance
        {
            get
            {
                // The clone is deactivated right away, so it stays hidden and out of the layer
                // depth handling until a Play call enables it.
                if (mInstance == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UIFullScreenEffect");
                    GameObject obj = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                    mInstance = obj.GetComponent<UIFullScreenEffect>();
                    obj.SetActive(false);
                }

                return mInstance;
            }
        }

        void Awake()
        {
            Init();
        }

        /// <summary>
        /// OnEnable and OnDisable pair up, so each activation's depth change is undone when the
        /// object is hidden.
        /// </summary>
        void OnEnable()
        {
            UIMgr.Instance.SetLayerDepth(gameObject);
        }

        void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
        }

        void OnDestroy()
        {
            mInstance = null;
        }

        /// <summary>
        /// The prefab must contain "blood" and "crack" children, each with "eff1" and "eff2"
        /// holding a TweenAlpha; a missing child makes Find return null and throws here.
        /// </summary>
        void Init()
        {
            mBloodEffectGroup = transform.Find("blood");
            mCrackEffectGroup = transform.Find("crack");

            mBloodEffectGroup.gameObject.SetActive(false);
            mCrackEffectGroup.gameObject.SetActive(false);

            mBloodEffect1 = mBloodEffectGroup.Find("eff1").GetComponent<TweenAlpha>();
            mBlookEffect2 = mBloodEffectGroup.Find("eff2").GetComponent<TweenAlpha>();

            mCrackEffect1 = mCrackEffectGroup.Find("eff1").GetComponent<TweenAlpha>();
            mCrackEffect2 = mCrackEffectGroup.Find("eff2").GetComponent<TweenAlpha>();

            gameObject.SetActive(false);
        }

        public void PlayBloodEffectInTimes(int playTimes)
        {
            if (mInstance != null && gameObject != null)
            {
                if (gameObject.activeSelf == false)
                    gameObject.SetActive(true);

                StartCoroutine(PlayBloodEffectInTimesRoutine(playTimes));
            }
        }

        /// <summary>
        /// Each pass restarts both tweens once and waits the first tween's duration. For example, 3
        /// plays with a duration of 0.5 give three flashes over about 1.5 seconds. A count of zero
        /// or less plays nothing.
        /// </summary>
        IEnumerator PlayBloodEffectInTimesRoutine(int playTimes)
        {
            if (mBloodEffectLooping == false)
            {
                // The flag is checked again after every wait, so starting the looping effect ends
                // this routine at its next pass.
                while (playTimes > 0 && mBloodEffectLooping == false)
                {
                    mBloodEffectGroup.gameObject.SetActive(true);

                    mBloodEffect1.style = UITweener.Style.Once;
                    mBloodEffect1.ResetToBeginning();
                    mBloodEffect1.PlayForward();
                    mBlookEffect2.style = UITweener.Style.Once;
                    mBlookEffect2.ResetToBeginning();
                    mBlookEffect2.PlayForward();

                    playTimes--;

                    yield return new WaitForSeconds(mBloodEffect1.duration);
                }
            }
        }

        public void PlayBloodEffectLooping()
        {
            if (mInstance != null && gameObject != null)
            {
                if (gameObject.activeSelf == false)
                    gameObject.SetActive(true);

                // Alpha is forced to 1 before ping-pong starts so the overlay is visible from the
                // first frame.
                mBloodEffectGroup.gameObject.SetActive(true);
                mBloodEffect1.GetComponent<UIWidget>().alpha = 1.0f;
                mBlookEffect2.GetComponent<UIWidget>().alpha = 1.0f;

                mBloodEffect1.style = UITweener.Style.PingPong;
                mBloodEffect1.ResetToBeginning();
                mBloodEffect1.PlayForward();
                mBlookEffect2.style = UITweener.Style.PingPong;
                mBlookEffect2.ResetToBeginning();
                mBlookEffect2.PlayForward();

                mBloodEffectLooping = true;
            }
        }

        /// <summary>
        /// Deactivating the object also stops any running counted coroutines, since Unity halts
        /// coroutines on inactive objects. Zero alpha and Once style leave the blood widgets hidden
        /// and ready for the next counted play.
        /// </summary>
        public void StopBloodEffect()
        {
            if (mInstance != null && gameObject != null)
            {
                gameObject.SetActive(false);

                mBloodEffectGroup.gameObject.SetActive(true);
                mBloodEffect1.GetComponent<UIWidget>().alpha = 0.0f;
                mBlookEffect2.GetComponent<UIWidget>().alpha = 0.0f;

                mBloodEffect1.style = UITweener.Style.Once;

                mBlookEffect2.style = UITweener.Style.Once;

                mBloodEffectLooping = false;
            }
        }

        public void PlayCrackEffectInTimes(int count)
        {
            if (mInstance != null && gameObject != null)
            {
                if (gameObject.activeSelf == false)
                    gameObject.SetActive(true);

                StartCoroutine(PlayCrackEffectInTimesRoutine(count));
            }
        }

        /// <summary>
        /// Crack tweens keep whatever style the prefab gives them, and this loop ignores
        /// mBloodEffectLooping, so cracks can play while blood loops.
        /// </summary>
        IEnumerator PlayCrackEffectInTimesRoutine(int playTimes)
        {
            while (playTimes > 0)
            {
                mCrackEffectGroup.gameObject.SetActive(true);

                mCrackEffect1.ResetToBeginning();
                mCrackEffect1.PlayForward();
                mCrackEffect2.ResetToBeginning();
                mCrackEffect2.PlayForward();

                playTimes--;

                yield return new WaitForSeconds(mCrackEffect1.duration);
            }
        }
    }
}
