/*
 * Plays the chest-drop presentation over a darkened, blurred snapshot of the main UI. When the
 * player taps open, it preloads the chest's ships and then pushes the UIOpenChest screen. Instance
 * adds the prefab under the UI root once and leaves it inactive until Show. Show stores the chest
 * id, result and league level, captures the blur, spawns the particle effect and schedules the
 * delayed reveal of the background and the label. OnButtonOpenClick runs PreloadShips, which hides
 * this view and hands an OpenedChest to the next screen.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Chest;

namespace Telnenex.SailCraft.Game.Common {
    public class UIChestEffect : MonoBehaviour
    {
        /// <summary>
        /// Set only by the Instance getter. IsActive reads it without creating it.
        /// </summary>
        private static UIChestEffect mInstance;

        public Transform chest;
        public UISprite spriteChestIcon;
        public Transform effectParent;
        [Space(10)]
        public GameObject prefabLeagueChest01;
        public GameObject prefabLeagueChest02;
        public GameObject prefabLeagueChestLegend;
        [Space(10)]
        public UIPanel panelEffect;
        public UIWidget widgetFrontOfEffect;

        [Space(10)]
        public UITexture textureBlur;
        public GameObject gameObjectBackground;
        public UILabel labelTipsReceived;
        public GameObject effectLeagueChest01;
        public GameObject effectLeagueChest02;
        public GameObject effectLeagueChestLegend;
        public UILabel labelLeagueTitle;

        /// <summary>
        /// Particle instance made by LoadParticleSystem. It is destroyed before being replaced and
        /// in Hide.
        /// </summary>
        private GameObject mEffect;
        /// <summary>
        /// Last captured snapshot. Blur keeps it so that it can destroy the old texture before
        /// storing the new one.
        /// </summary>
        private Texture2D mBlurTexture;

        /// <summary>
        /// These three values are set by Show. They are read later by the delayed ShowButtonOpen
        /// and by the open button handler.
        /// </summary>
        private int mLeagueLevel;
        private string mChestId;
        private ChestResult mChestResult;

        public static UIChestEffect Instance {
            get {
                if(mInstance == null) {
                    // The prefab is added as a child of the UI root and then deactivated, so it
                    // stays hidden until Show activates it.
                    var prefab = Resources.Load<GameObject>( "UIPrefabs/other/UIChestEffect");
                    var couponGO = NGUITools.AddChild(Game.UI.UIMgr.Instance.root.gameObject, prefab);
                    mInstance = couponGO.GetComponent<UIChestEffect>();
                    couponGO.SetActive(false);
                    if( mInstance == null ) {
                        LoggerSingleton<AppLogger>.Error("You forget add script UIChestEffect to this object.");
                        return null;
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Unlike Instance, this getter never creates the view. It reports false if Instance has
        /// never been read.
        /// </summary>
        public static bool IsActive {
            get {
                if(mInstance != null) {
                    return mInstance.gameObject.activeInHierarchy;
                }
                return false;
            }
        }

        private void Awake()
        {
            // The chest and background start hidden, and Show turns them on in its own order.
            chest.gameObject.SetActive(false);
            if(mEffect != null) {
                Destroy(mEffect);
            }
            gameObjectBackground.SetActive(false);
        }

        private void OnEnable() {
            // Raises this view's layer depth while it is visible. OnDisable restores it, so the
            // two calls stay paired with activation.
            Game.UI.UIMgr.Instance.SetLayerDepth(gameObject);
        }

        private void OnDisable() {
            Game.UI.UIMgr.Instance.RestoreLayerDepth(gameObject);
        }

        private void Blur()
        {
            // The blur is switched on and both textures are set to white, so the capture is taken
            // without the gray tint applied below.
            Game.UI.UIMgr.Instance.BlurScene();
            // Only textures that are active get tinted. The same checks guard the gray tint
            // further down.
            if (Game.UI.UIMgr.Instance.blurBackgroundTexture.gameObject.activeSelf)
            {
                Game.UI.UIMgr.Instance.blurBackgroundTexture.color = Color.white;
            }
            if (textureBlur.gameObject.activeSelf)
            {
                textureBlur.color = Color.white;
            }

            var renderTexture = Telnenex.SailCraft.Utils.XMobileBlur.
                BlurTexture(Game.UI.UIMgr.Instance.MainUICamera);

            Texture2D texture2D = new Texture2D(renderTexture.width, renderTexture.height,
                TextureFormat.ARGB32, renderTexture.useMipMap);
            // ReadPixels reads from RenderTexture.active, so the blurred render texture must be
            // made active before the copy.
            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture2D.Apply();

            // Destroying the previous snapshot keeps repeated Show calls from piling up textures.
            if (mBlurTexture != null)
            {
                Destroy(mBlurTexture);
            }
            mBlurTexture = texture2D;
            textureBlur.mainTexture = texture2D;

            Game.UI.UIMgr.Instance.DismissBlurScene();
            // 80/255 ≈ 0.31, so both backgrounds are drawn at about a third of full brightness
            // behind the chest.
            float gray = 80.0f / 255;
            if (Game.UI.UIMgr.Instance.blurBackgroundTexture.gameObject.activeSelf)
            {
                Game.UI.UIMgr.Instance.blurBackgroundTexture.color = new Color(gray, gray, gray, 1);
            }
            if (textureBlur.gameObject.activeSelf)
            {
                textureBlur.color = new Color(gray, gray, gray, 1);
            }
        }

        private void LoadParticleSystem() {
            if (mEffect != null)
            {
                Destroy(mEffect);
                mEffect = null;
            }
            // The effect is built from prefabLeagueChest01 whatever the league level is. It is
            // parented to effectParent at zero local position and unit scale.
            mEffect = Instantiate(prefabLeagueChest01);
            mEffect.transform.parent = effectParent;
            mEffect.transform.localPosition = Vector3.zero;
            mEffect.transform.localScale = Vector3.one;
            // Three named children are looked up, and any that are missing are skipped.
            var trans_small_star = mEffect.transform.Find("small_star");
            var trans_subEmitter = mEffect.transform.Find("SubEmitter0");
            var trans_Particle       = mEffect.transform.Find("Particle System");
            if (trans_small_star != null) {
                // UIEffectSortBehavior sorts the particles against panelEffect and
                // widgetFrontOfEffect. The star and sub-emitter children get AddQueue true, and
                // the main particle system gets false.
                var behavoir = NGUITools.AddMissingComponent<UIEffectSortBehavior>(trans_small_star.gameObject);
                behavoir.panel = panelEffect;
                behavoir.widgetInFrontOfMe = widgetFrontOfEffect;
                behavoir.AddQueue = true;
            }
            if( trans_subEmitter != null ) {
                var behavoir = NGUITools.AddMissingComponent<UIEffectSortBehavior>(trans_subEmitter.gameObject);
                behavoir.panel = panelEffect;
                behavoir.widgetInFrontOfMe = widgetFrontOfEffect;
                behavoir.AddQueue = true;
            }
            if(trans_Particle != null) {
                var behavoir = NGUITools.AddMissingComponent<UIEffectSortBehavior>(trans_Particle.gameObject);
                behavoir.panel = panelEffect;
                behavoir.widgetInFrontOfMe = widgetFrontOfEffect;
                behavoir.AddQueue = false;
            }
        }

        public void Show(string chestId, ChestResult chestResult, int leagueLevel) {
            mChestId = chestId; mChestResult = chestResult;
            mLeagueLevel = leagueLevel;
            // The label is hidden first, and ShowLeagueChestLabel reveals it later.
            labelTipsReceived.gameObject.SetActive(false);
            // Blur runs before the object is activated. When the view was hidden, the snapshot
            // therefore does not contain it.
            Blur();
            gameObject.SetActive(true);
            Structs.ChestProtype chestProtype = DataBase.Instance.GetChestProtype(chestId);
            // If the id has no prototype, the icon keeps whatever sprite it had before.
            if( chestProtype!=null) {
                spriteChestIcon.spriteName = chestProtype.ChestEffectIcon;
            }
            LoadParticleSystem();
            gameObjectBackground.SetActive(false);
            // ShowButtonOpen fills in the label text at 0.367 s, and the coroutine shows the label
            // at 0.5 s, so the text is already set when it appears.
            Invoke("ShowButtonOpen",0.367f);
            StartCoroutine(ShowLeagueChestLabel());
            chest.gameObject.SetActive(true);
            Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect("sfx_box_drop_once");
        }

        private IEnumerator ShowLeagueChestLabel() {
            yield return new WaitForSeconds(0.5f);
            labelTipsReceived.gameObject.SetActive(true);
        }

        /// <summary>
        /// Turns on the background and fills the received-tips label with the chest's localized
        /// name. It reads the chest id that Show stored.
        /// </summary>
        private void ShowButtonOpen() {
            gameObjectBackground.SetActive(true);
            var chestProtype = DataBase.Instance.GetChestProtype(mChestId);
            labelTipsReceived.text = string.Format(Localization.MyLocalization.GetString("text_tips_received", true), Localization.MyLocalization.GetString(chestProtype.NameKey, true));
            // All three league effect objects are switched off here.
            effectLeagueChest01.SetActive(false);
            effectLeagueChest02.SetActive(false);
            effectLeagueChestLegend.SetActive(false);
        }

        [ContextMenu("Show")]
        public void ShowForContextMenu() {
            Show(string.Empty, null, 10);
        }

        [ContextMenu("Hide")]
        public void Hide()
        {
            chest.gameObject.SetActive(false);
            // Also hides the "loading_chest_ship" indicator that PreloadShips shows.
            UILoading.Instance.Hide("loading_chest_ship");
            if (mEffect != null)
            {
                Destroy(mEffect);
            }
            gameObjectBackground.SetActive(false);
            gameObject.SetActive(false);
        }

        public void OnButtonOpenClick() {
            // Requires the id and result stored by Show. The open button does nothing before Show
            // has supplied them.
            if(!string.IsNullOrEmpty(mChestId) && mChestResult!=null) {
                StartCoroutine(PreloadShips(mChestId, mChestResult));
            }
        }

        /// <summary>
        /// Shows the loading indicator and builds an OpenedChest marked as not coming from the
        /// shop, using the league level stored by Show. It creates the ship view and then waits for
        /// the ship assets to preload. After that it hides the indicator and this view, closes the
        /// float info and pushes UIOpenChest with the chest.
        /// </summary>
        private IEnumerator PreloadShips(string chestId, ChestResult chestResult) {
            UILoading.Instance.Show("loading_chest_ship", 0f, -1f);
            var chestProtype = DataBase.Instance.GetChestProtype(chestId);
            OpenedChest openedChest                                                   = new OpenedChest();
            openedChest.ComeFromShop         = false;
            openedChest.leagueLevel       = mLeagueLevel;
            openedChest.ChestProtype     = chestProtype;
            openedChest.ChestResult      = chestResult;
            openedChest.CreateShipView();
            // The yield waits until PreLoadShipAssets finishes, so UIOpenChest opens only after
            // the ship assets are loaded.
            yield return Telnenex.SailCraft.Common.CoroutineUtil.StartMonoCoroutine(
                openedChest.PreLoadShipAssets()
                );
            UILoading.Instance.Hide("loading_chest_ship");
            Hide();
            UIUtils.CloseFloatInfo();
            UIMgr.Instance.Push("UIOpenChest", null, false, openedChest, chestId.ToString());
        }

        public void Close() {
            // Same teardown as Hide.
            Hide();
        }
    }
}
