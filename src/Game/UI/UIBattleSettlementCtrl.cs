/*
 * Drives the end-of-battle screen. It first shows both fleets' statistics and a star animation.
 * For live PvP battles it then steps through trophy rewards, a possible league promotion or
 * demotion and a promotion chest, and finally returns to the lobby. OnInit must receive the result
 * kind and the CastingParams before SetData reads both players from BattleProcess and their turn
 * data from those params, then resets the effects and fills the labels. Each stage's coroutines
 * end by setting a flag (animationEnds, leagueRewardAnimationEnds, leagueUpOrDownAnimationEnds);
 * that stage's tap handler ignores taps until the flag is set, then records the next
 * mBattleResultShowState and shows the next stage or leaves. Exits from the tap handlers and from
 * a failed chest request go through OnTapToExitBattleInGuideState when the guide runs and the hook
 * is set, and through BackToHometowm otherwise.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;
using MELVITIA.Neton;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Bridge;
namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Singleton-style UI node: Awake publishes the instance and OnDestroy clears it. The rest of
    /// the class is the settlement flow, driven by Unity callbacks, coroutines and NGUI button
    /// handlers.
    /// </summary>
    public class UIBattleSettlementCtrl : UINode
    {
        /// <summary>
        /// Selects the flow. PVPResult leads from the stats panel into the league stages (unless
        /// this is a playback). FriendWarResult shows "+0" with no rewards, and the first accepted
        /// close tap leaves the screen.
        /// </summary>
        public enum BattleResultEnum
        {
            PVPResult = 1,
            FriendWarResult = 2,
        }

        /// <summary>
        /// Stage currently on screen, read from outside through GetBattleResultShowState. It is
        /// None until SetData sets ShowBattleResultData, and each click handler updates it right
        /// after building the next stage.
        /// </summary>
        public enum BattleResultShowState
        {
            ShowBattleResultData = 1,
            ShowLeagueReward = 2, 
            ShowLeaguePromotion = 3, 
            ShowLeagueDemotion = 4,
            ShowLeaguePromotionChest =5, 
            None=6
        }

        /// <summary>
        /// Holds the most recently awakened instance and is reset to null when that object is
        /// destroyed, so Instance is null while no settlement screen exists.
        /// </summary>
        private static UIBattleSettlementCtrl mInstance;
		/// <summary>
		/// Created lazily by BattleVideoObj and only deactivated, never destroyed, in OnCloseNode,
		/// so later accesses reuse the same object.
		/// </summary>
		private GameObject mBattleVideoUI;

		/// <summary>
		/// Static hook for guided battles. When the guide state is active and this is non-null, the
		/// exit paths call it instead of BackToHometowm.
		/// </summary>
		public static Action OnTapToExitBattleInGuideState;

        /// <summary>
        /// Sprite names for spriteTrophy. leagueTrophy is used once the medal count reaches
        /// SailCraftGlobalConfig.settlementLeagueMedal, and trophy is used below that.
        /// </summary>
        private const string leagueTrophy = "img_league_medal";
        private const string trophy = "img_medal";

		public static UIBattleSettlementCtrl Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// The first access loads the UIBattleVideo prefab from Resources, parents it under the UI
        /// root and moves it to the Everyplay HUD camera layer. Every later access returns that
        /// cached object.
        /// </summary>
        public GameObject BattleVideoObj
        {
            get
            {
                if (mBattleVideoUI != null)
                {
                    return mBattleVideoUI;
                }
                GameObject original = Resources.Load<GameObject>("UIPrefabs/menu/UIBattleVideo");
                mBattleVideoUI = NGUITools.AddChild(UIMgr.Instance.root.gameObject, original);
                NGUITools.SetLayer(mBattleVideoUI, LayerUtils.LayerEveryplayHudCamera);
                return mBattleVideoUI;
            }
        }

        void Awake()
        {
            // Last writer wins: a second instance awakening replaces the reference held by the
            // first.
            mInstance = this;

        }

        void OnDestroy()
        {
            mInstance = null;
        }

        /// <summary>
        /// Empty override, so whatever the base node does on a back press does not run here; the
        /// screen is left only through its tap handlers.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        /// <summary>
        /// Expects param[0] to be a BattleResultEnum and param[1] a CastingParams whenever any
        /// parameter is passed. With an empty array the two fields keep their earlier values, and
        /// SetData still reads mCastringParams, so a first open must pass both.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (param.Length > 0)
            {
                mBattleResult = (BattleResultEnum)param[0];
                mCastringParams = (CastingParams)param[1];
            }
            SetData();


            return base.OnInit(param);
        }


        /// <summary>
        /// gameObjectBattleSettlement is the stats panel and gameObjectLeague the root of the
        /// league stages. InitParticleEffectAndUI shows the first and hides the second, and
        /// ShowLeagueRewards swaps them.
        /// </summary>
        [Space(10)]

        public GameObject gameObjectBattleSettlement;
        public GameObject gameObjectLeague;

        [Space(5)]
        //之前的
        public UILabel labelMyname;														// 我的名字
        public UILabel labelMyguildName;										        //我的公会
        public UILabel labelMyLevel;           										    // 等级
        public UISprite spriteMyGuildIconBg;                                            //工会图標背景圖
        public UISprite spriteMyGuildIconShade;                                        //工会图標陰影圖
        public UISprite spriteMyGuildIconPattern;                                         //工会图標圖案
        public UISprite spriteMyNoGuildIcon;                                            //沒有公會
        public UILabel labelTrophyChangeNum;											// 獎盃數量改變的量
        public Transform contentLocalPlayerReward;										// 獎勵內容
        public UILabel labelMyFleetHp;                                              	// 整場的舰队生命
        public UILabel labelMyBattleShipNum;                                        	// 整場的战船数量
        public UILabel labelMySeaArea;                                                	// 整場的舰队航速
        public UILabel labelMyHitRate;                                                	// 整場的命中率
        public UILabel labelMyHighestBatter;                                          	// 整場的最高連擊
        public UILabel labelMyNoReward;                                                 // 無獎勵
        public UISprite spriteMyBattleResultDraw;                                       // 我的战斗结果是平局
        public UITable tableMyReward;                                                   // 我的獎勵
        public UISprite spriteCoinReward;                                              // 金幣獎勵
        public UISprite spriteMineralReward;                                           // 礦石獎勵
        public UILabel labelCoin;                                                     // 金幣数量
        public UILabel labelMineral;                                                   // 礦石数量
        public UILabel labelResourcesLimit;                                             //資源上限


        /// <summary>
        /// Star effect objects. PlayStarAnimation always enables the one-star object first, and the
        /// coroutines then add the two- and three-star objects after half-second steps.
        /// </summary>
        public Transform tfEffectMyOneStar;   //特效1星
        public Transform tfEffectMyTwoStar;     //特效2星
        public Transform tfEffectMyThreeStar;  //特效3星
        public Transform transformMyWin;   //win文字特效

        public ParticleSystem particleMyWin;
        [Space(10)]

        //後來加的
        public UILabel labelRivalName;                                          	//RivalPlayer 对手名字
        public UILabel labelRivalLevel;                                         	//RivalPlayer 对手等级
        public UILabel labelRivalguildName;                                      //RivalPlayer 对手的公会名称
        public UISprite spriteRivalGuildIconBg;                                      //RivalPlayer 對手工會ICON背景
        public UISprite spriteRivalGuildIconShade;                                 //RivalPlayer 對手工會ICON陰影
        public UISprite spriteRivalGuildIconPattern;                                    //RivalPlayer 對手工會ICON圖案
        public UISprite spriteRivalNoGuildIcon;                                            //沒有公會
        public UILabel labelRivalFleetHp;                                           //RivalPlayer 整场的舰队生命
        public UILabel labelRivalBattleShipNum;                                     //RivalPlayer 整场的战船数量
        public UILabel labelRivalSeaArea;                                           //RivalPlayer 整场的舰队航速
        public UILabel labelRivalHitRate;                                           //RivalPlayer 整场的命中率
        public UILabel labelRivalHighestBatter;                                     //RivalPlayer 整场的最高连击
        public UISprite spriteRivalBattleResultDraw;                                    //对手战斗结果是平局
        public Transform transformRivalWin;   //win文字特效

        [Space(10)]

        public UILabel labelRoundNum;                                          //回合数

        public Transform tfEffRivalOneStar;   //特效1星
        public Transform tfEffRivalTwoStar;     //特效2星
        public Transform tfEffRivalThreeStar;  //特效3星
        public ParticleSystem particleRivalWin;
        public UISprite spriteSaveVideo;
        public UISprite spriteTrophy;
        public GameObject gameObjectPopLikeOurGame;  //是否喜歡
        public GameObject gameObjectPopCommentGame;  //评论
        public UILabel labelCommentGame;

        [Space(10)]


        //之後的
        public UISprite spriteLeagueTitleBg;
        public UILabel labelLeagueTitle;
        public UITexture spriteLeagueIcon;
        public UISlider sliderTrophy;
        /// <summary>
        /// The trophy count tweens take their start value from this label's text through
        /// Convert.ToInt32, so it must hold a plain integer whenever a tween begins.
        /// </summary>
        public UILabel labelMyTrophyMolecular;//滑條  上的數目  (當聯賽為大帥臺的時候  顯示的是盃數量   /  數字為空)
        public UILabel labelMyTrophyDenominator;//滑條  下的數目   (當聯賽不為大帥臺的時候  顯示的是盃數量   /  UI上面的數字)

        public ParticleSystem particleLeagueBg;
        public ParticleSystem particleLeagueBg2;
        public ParticleSystem particleLeagueBg3;
        public Transform transformLeagueUp;  //升聯賽
        public Transform transformLeagueDown; //下聯賽
        /// <summary>
        /// Both colliders are disabled by InitParticleEffectAndUI and enabled only when their stage
        /// is built. The chest collider also guards OnLeagueRewardChestBgClick so that it runs
        /// once.
        /// </summary>
        public BoxCollider boxColliderLeagueUpOrDown;
        public BoxCollider boxColliderLeagueChest;
        public UITexture spriteLeagueUp;
        public UITexture spriteLeagueDown;
        public Transform transformMineralReward;  //礦石
        public Transform transformCoinReward;   //金幣
        public UILabel labelLeagueTip;//升級降級時候的提示
        public UILabel labelLeagueAlias;//聯賽級別的別名
        public UILabel labelClickScreen;//點擊屏幕  繼續
        public UILabel labelLeagueSeaSon;//聯賽賽季進行中的提醒
        public UICommon.UIChatInBattleMgr chatInBattleMgr;
        [Space(10)]

        public GameObject gameObjectLeagueReward;
        public GameObject gameObjectLeagueRewardContent;
        public Transform transformTrophy;  //獎盃的節點
        /// <summary>
        /// Made visible in OnOpenNode only when the battle being shown is a playback.
        /// </summary>
        public UISprite RePlaybackButton;

        public GameObject gameObjectLeagueTilteEffect;

        /// <summary>
        /// 联赛进度条特效Go
        /// </summary>
        public GameObject gameObjectProgressEffect;

        [Space(10)]
        public Transform transformChestAnimation;
        public UISprite spriteLeagueRewardChest;
        public GameObject gameObjectLeguaePromotionChest;
        public UILabel labelLeaguePromotionChestTitle;
        public Transform transformChestEffect1;  //第一个联赛的特效 Clear
        public Transform transformChestEffect2;  //第二个联赛的特效 Amber
        public Transform transformChestEffect3;  //第三个联赛的特效 Opal
        public Transform transformChestEffect4;  //宝箱底下特效
        /// <summary>
        /// The two players are taken from BattleProcess, while their turn data and the reward come
        /// from mCastringParams in SetData. mLocalPlayerReward is the same object as
        /// mLocalPlayerTurnData.reward.
        /// </summary>
        private PlayerModel mLocalPlayer;
        private PlayerModel mRivalPlayer;
        private BattleResultEnum mBattleResult;
        private CastingParams mCastringParams;
        private PlayerTurnData mLocalPlayerTurnData;
        private PlayerTurnData mRivalPlayerTurnData;
        private Reward mLocalPlayerReward;

        /// <summary>
        /// Determines whether this instance animation ends
        /// </summary>
        private bool animationEnds = false;

        /// <summary>
        /// Set at the end of LeagueShowTrophyAndRewards and cleared by the first accepted tap in
        /// OnLeagueRewardsBgClick, so a tap during the trophy animation is ignored.
        /// </summary>
        private bool leagueRewardAnimationEnds = false;

        /// <summary>
        /// Set only when LeagueUpOrDownShowTrophySlider finishes, about 2.8 seconds after the
        /// promotion or demotion stage starts.
        /// </summary>
        private bool leagueUpOrDownAnimationEnds = false;

        /// <summary>
        /// The one league icon effect currently spawned from the pool. ShowLeagueIconEffect
        /// despawns it before spawning a replacement, and OnCloseNode despawns it.
        /// </summary>
        private Transform mLeagueIconEffect;

        /// <summary>
        /// Callback held while a rating request is in flight. ResponseUserComments runs it once on
        /// success and then clears it; a newer request overwrites it.
        /// </summary>
        private System.Action mCallbackComments;

        //我的星星比對手多
        private bool myStarsMost = true;

		/// <summary>
		/// Private backing field for GetBattleResultShowState.
		/// </summary>
		private BattleResultShowState mBattleResultShowState = BattleResultShowState.None;
		public BattleResultShowState GetBattleResultShowState
		{
			get { return mBattleResultShowState; }
		}
        /// <summary>
        /// Must run after mCastringParams is set. InitParticleEffectAndUI runs before Refresh so
        /// that every effect and league panel starts hidden and all three animation flags start
        /// false before the labels are filled.
        /// </summary>
        public void SetData()
        {
            mLocalPlayer = BattleProcess.Instance.LocalPlayer;
            mRivalPlayer = BattleProcess.Instance.RivalPlayer;
            mLocalPlayerTurnData = mCastringParams.GetMyTurnData();
            mRivalPlayerTurnData = mCastringParams.GetRivalTurnData();

            mLocalPlayerReward = mLocalPlayerTurnData.reward;
            mBattleResultShowState = BattleResultShowState.ShowBattleResultData;

            InitParticleEffectAndUI();
            Refresh();
        }


        /// <summary>
        /// The blur and base open come first, then the star animation starts. The chat manager is
        /// hidden first and shown again only for a live battle outside the guide, while the replay
        /// button appears only for playbacks.
        /// </summary>
        public override void OnOpenNode()
        {
            UIMgr.Instance.Blur(gameObject);
            base.OnOpenNode();
            PlayStarAnimation();           
            chatInBattleMgr.gameObject.SetActive(false);     

            if (UIBattleHud.IsPlayBack)
            {
                RePlaybackButton.gameObject.SetActive(true);           
            }
            else
            {
                RePlaybackButton.gameObject.SetActive(false);
                if (GameStateMachine.Instance.InGuide == false)
                {
                    chatInBattleMgr.gameObject.SetActive(true);    
                    chatInBattleMgr.SetData();
                }
            }
            ProcessBattleResultAnalystic();

        }

        /// <summary>
        /// While the stats panel is visible, one chat item is dequeued per frame. An item whose
        /// BattleId differs from the current battle is dequeued and dropped without being shown.
        /// </summary>
        protected override void Update()
        {
            if (gameObjectBattleSettlement.activeSelf)
            {
                ChatInBattleData chatData = BattleProcess.Instance.DequeueChatData();
                if (chatData != null && chatData.BattleId == BattleProcess.Instance.GetBattleId())
                {
                    HandleChatDataInBattle(chatData);
                }
            }
            base.Update();
        }

        /// <summary>
        /// A rival bubble that is already visible is deactivated before EnableRivalChatContent, so
        /// the new message is applied to an inactive object.
        /// </summary>
        private void HandleChatDataInBattle(ChatInBattleData chatData)
        {
            if (chatInBattleMgr.rivalChatContent.activeSelf)
            {
                chatInBattleMgr.rivalChatContent.SetActive(false);
            }
            chatInBattleMgr.EnableRivalChatContent(chatData);
        }


        /// <summary>
        /// A tap on an open chat panel closes it. A tap on a closed panel opens it only when the
        /// timestamp difference since lastSendTime is greater than 1; for example, a message sent
        /// at 100 keeps it closed at 101 and lets it open at 102.
        /// </summary>
        public void OnButtonChatClick()
        {
            if (chatInBattleMgr.tranformChatContent.gameObject.activeSelf)
            {
                chatInBattleMgr.tranformChatContent.gameObject.SetActive(false);
                return;
            }
            if ((TimeUtils.GetTimeStamp() - chatInBattleMgr.lastSendTime) > 1)
            {
                chatInBattleMgr.tranformChatContent.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Reports the outcome to SDKBridge for live, non-guide battles only. The battle type is
        /// Friend unless the result is PVPResult. The duration is the casting timestamp minus the
        /// battle start time, converted to int.
        /// </summary>
        private void ProcessBattleResultAnalystic()     
        {
            if (UIBattleHud.IsPlayBack || GameStateMachine.Instance.InGuide)
            {
                return;
            }
            BattleType battleType = BattleType.Friend;
            if (mBattleResult == BattleResultEnum.PVPResult)
            {
                battleType = BattleType.PVP;
            }
            int winnerUin = mCastringParams.battleWinnerUin;
            int battleDuration = Convert.ToInt32(mCastringParams.castingTimestamp -
                                                 BattleProcess.Instance.BattleInfo.GetBattleStartTime());
            // The winner uin picks the event. If it matches the local player the battle is a
            // success, if it matches the rival it is a failure, and any other value (no winner) is
            // reported as a tie.
            if (BattleProcess.Instance.LocalPlayerUin == winnerUin)
            {
                SDKBridge.Instance.OnEventBattleSuccess(battleType, winnerUin, battleDuration);
            }
            else if (BattleProcess.Instance.RivalPlayer.Uin == winnerUin)
            {
                SDKBridge.Instance.OnEventBattleFailed(battleType, winnerUin, battleDuration);
            }
            else
            {
                SDKBridge.Instance.OnEventBattleTied(battleType, battleDuration);
            }
        }

        /// <summary>
        /// The side with more stars plays the result effect once its own stars finish. Ties count
        /// for the local side, so 2 against 2 leaves myStarsMost true and only the local coroutine
        /// calls PlayBattleResultEffect.
        /// </summary>
        private void PlayStarAnimation()
        {
            //判斷我的星星是不是比對手多
            if (mLocalPlayerTurnData.starNum >= mRivalPlayerTurnData.starNum)
            {
                myStarsMost = true;
            }
            else
            {
                myStarsMost = false;
            }

            // A local count of 0 calls PlayBattleResultEffect immediately when the local side
            // leads or ties. For example, 0 against 0 plays it here at once, and the rival's case
            // 0 then does nothing. A count outside 0–3 skips all effects and unlocks the close
            // button directly.
            switch (mLocalPlayerTurnData.starNum)
            {
                case 0:
                    if (myStarsMost == true)
                    {
                        PlayBattleResultEffect();
                    }
                    break;
                case 1:
                    {
                        SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleendStar01Once);
						tfEffectMyOneStar.gameObject.SetActive(true);
                        StartCoroutine(MyPlayOneStarEffect());
                    }
                    break;

                case 2:
                    {
                        SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleendStar01Once);
						tfEffectMyOneStar.gameObject.SetActive(true);
						StartCoroutine(MyPlayTwoStarEffect());
                    }
                    break;

                case 3:
                    {
                        SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleendStar01Once);
						tfEffectMyOneStar.gameObject.SetActive(true);
						StartCoroutine(MyPlayThreeStarEffect());
                    }
                    break;
                default:
                    {
                        animationEnds = true;
                    }
                    break;
            }
            // Rival stars play without sound. For example, with the local side at 1 and the rival
            // at 3, myStarsMost is false and RivalPlayThreeStarEffect calls the result effect
            // after 0.5 + 0.5 + 1 seconds.
            switch (mRivalPlayerTurnData.starNum)
            {
                case 0:
                    if (myStarsMost == false)
                    {
                        PlayBattleResultEffect();
                    }
                    break;
                case 1:
                    {
						tfEffRivalOneStar.gameObject.SetActive(true);
                        StartCoroutine(RivalPlayOneStarEffect());
                    }
                    break;
                case 2:
                    {
						tfEffRivalOneStar.gameObject.SetActive(true);
                        StartCoroutine(RivalPlayTwoStarEffect());
                    }
                    break;
                case 3:
                    {
						tfEffRivalOneStar.gameObject.SetActive(true);
                        StartCoroutine(RivalPlayThreeStarEffect());
                    }
                    break;
                default:
                    {
                        animationEnds = true;
                    }
                    break;
            }
        }


        /// <summary>
        /// Refresh this instance.
        /// </summary>
        private void Refresh()
        {
            // Only PVPResult shows a trophy change. A non-negative medal value is drawn green with
            // an explicit plus (30 becomes "+30"), and a negative value is drawn red with its own
            // sign (-12 stays "-12").
            switch (mBattleResult)
            {
                case BattleResultEnum.PVPResult:
                    labelMyNoReward.gameObject.SetActive(false);
                    tableMyReward.gameObject.SetActive(true);
                    if (mLocalPlayerReward.medal >= 0)
                    {
                        labelTrophyChangeNum.color = new Color(0, 1, 0);
                        labelTrophyChangeNum.text = string.Format("+{0}", mLocalPlayerReward.medal);
                    }
                    else
                    {
                        labelTrophyChangeNum.color = ColorUtils.red;
                        labelTrophyChangeNum.text = string.Format("{0}", mLocalPlayerReward.medal);
                    }
                    // A playback hides the reward table, the reward content and the resource-limit
                    // note, so SetRewardContent runs only for live battles.
                    if (UIBattleHud.IsPlayBack) 
                    {  //當是看回放的時候  就不顯示
                        tableMyReward.gameObject.SetActive(false);
                        contentLocalPlayerReward.gameObject.SetActive(false);
                        labelResourcesLimit.gameObject.SetActive(false);
                    }
                    else
                    {
                        tableMyReward.gameObject.SetActive(true);
                        contentLocalPlayerReward.gameObject.SetActive(true);
                        SetRewardContent();
                    }
                    break;
                // Friend battles show the no-reward label and a fixed "+0" and hide the reward
                // table and limit note.
                case BattleResultEnum.FriendWarResult:
                    labelMyNoReward.gameObject.SetActive(true);
                    tableMyReward.gameObject.SetActive(false);
                    labelResourcesLimit.gameObject.SetActive(false);
                    labelTrophyChangeNum.text = "+0";
                    break;
                default:

                    break;
            }
            //----------------------------------------------------------------

            labelMyname.text = mLocalPlayer.Name;
            labelMyLevel.text = mLocalPlayer.Level.ToString();
            labelMyFleetHp.text = mLocalPlayerTurnData.fleetHp.ToString();
            labelMyBattleShipNum.text = mLocalPlayerTurnData.battleShipsNum.ToString();
            labelMySeaArea.text = mLocalPlayer.CurrentBattleFormation.FleetArea.ToString();
            labelMyHitRate.text = string.Format("{0}%", mLocalPlayerTurnData.hitRate);
            labelMyHighestBatter.text = mLocalPlayerTurnData.maxComboInAllRound.ToString();
            // An empty GuildId counts as having no guild: the placeholder icon and the localized
            // no-guild text replace the three-part guild symbol.
            if (string.IsNullOrEmpty(mLocalPlayer.MyGuild.GuildId))
            {
                spriteMyNoGuildIcon.gameObject.SetActive(true);
                spriteMyGuildIconBg.gameObject.SetActive(false);
                labelMyguildName.text = MyLocalization.GetString("text_no_guild");
            }
            else
            {
                spriteMyNoGuildIcon.gameObject.SetActive(false);
                spriteMyGuildIconBg.gameObject.SetActive(true);
                spriteMyGuildIconBg.spriteName = mLocalPlayer.MyGuild.guildSymbol.background;
                spriteMyGuildIconShade.spriteName = mLocalPlayer.MyGuild.guildSymbol.shade;
                spriteMyGuildIconPattern.spriteName = mLocalPlayer.MyGuild.guildSymbol.pattern;
                labelMyguildName.text = mLocalPlayer.MyGuild.guildName;
            }
            labelMyguildName.color = new Color(180 / 255f, 218 / 255f, 245 / 255f);
            labelRivalName.text = mRivalPlayer.Name;
            labelRivalLevel.text = mRivalPlayer.Level.ToString();
            labelRivalFleetHp.text = mRivalPlayerTurnData.fleetHp.ToString();
            labelRivalBattleShipNum.text = mRivalPlayerTurnData.battleShipsNum.ToString();
            labelRivalSeaArea.text = mRivalPlayer.CurrentBattleFormation.FleetArea.ToString();
            labelRivalHitRate.text = string.Format("{0}%", mRivalPlayerTurnData.hitRate);
            labelRivalHighestBatter.text = mRivalPlayerTurnData.maxComboInAllRound.ToString();

            labelClickScreen.gameObject.SetActive(true);

            // Each stat pair is passed with both its labels to SetLabelSizeAndColor, after their
            // texts are set above.
            Telnenex.SailCraft.Utils.Utils.SetLabelSizeAndColor(mLocalPlayerTurnData.fleetHp, mRivalPlayerTurnData.fleetHp, labelMyFleetHp, labelRivalFleetHp);
            Telnenex.SailCraft.Utils.Utils.SetLabelSizeAndColor(mLocalPlayerTurnData.battleShipsNum, mRivalPlayerTurnData.battleShipsNum, labelMyBattleShipNum, labelRivalBattleShipNum);
            Telnenex.SailCraft.Utils.Utils.SetLabelSizeAndColor(mLocalPlayer.CurrentBattleFormation.FleetArea, mRivalPlayer.CurrentBattleFormation.FleetArea, labelMySeaArea, labelRivalSeaArea);
            Telnenex.SailCraft.Utils.Utils.SetLabelSizeAndColor(mLocalPlayerTurnData.hitRate, mRivalPlayerTurnData.hitRate, labelMyHitRate, labelRivalHitRate);
            Telnenex.SailCraft.Utils.Utils.SetLabelSizeAndColor(mLocalPlayerTurnData.maxComboInAllRound, mRivalPlayerTurnData.maxComboInAllRound, labelMyHighestBatter, labelRivalHighestBatter);

            if (string.IsNullOrEmpty(mRivalPlayer.MyGuild.GuildId))
            {
                spriteRivalNoGuildIcon.gameObject.SetActive(true);
                spriteRivalGuildIconBg.gameObject.SetActive(false);
                labelRivalguildName.text = MyLocalization.GetString("text_no_guild");
            }
            else
            {
                spriteRivalNoGuildIcon.gameObject.SetActive(false);
                spriteRivalGuildIconBg.gameObject.SetActive(true);
                spriteRivalGuildIconBg.spriteName = mRivalPlayer.MyGuild.guildSymbol.background;
                spriteRivalGuildIconShade.spriteName = mRivalPlayer.MyGuild.guildSymbol.shade;
                spriteRivalGuildIconPattern.spriteName = mRivalPlayer.MyGuild.guildSymbol.pattern;


                labelRivalguildName.text = mRivalPlayer.MyGuild.guildName;
            }
            labelRivalguildName.color = new Color(223 / 255f, 187 / 255f, 188 / 255f);
            // battleResult is read here and in the effect code as 1 for a local win, 0 for a draw
            // and -1 for a rival win. After a rival win the round count is taken from the rival's
            // turn data instead.
            labelRoundNum.text = mLocalPlayerTurnData.roundCount.ToString();

            if (mCastringParams.battleResult == -1)
            {
                labelRoundNum.text = mRivalPlayerTurnData.roundCount.ToString();

            }

        }

        /// <summary>
        /// A single local star waits one second after its sound before the result effect, which
        /// plays only if the local side leads or ties.
        /// </summary>
        IEnumerator MyPlayOneStarEffect()
        {
          
            yield return new WaitForSeconds(1f);   
            if (myStarsMost == true)
                PlayBattleResultEffect();

        }

        /// <summary>
        /// Any battleResult other than 1 or 0 shows the rival's win text. A draw puts the draw
        /// sprite on both sides and plays no sound. The 1-second follow-up in SetBattleVideoTrue is
        /// started in every case.
        /// </summary>
        private void PlayBattleResultEffect()
        {
            if (mCastringParams.battleResult == 1)
            {
				SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxWinnerEffectOnce);
				transformMyWin.gameObject.SetActive(true);
            }
            else if (mCastringParams.battleResult == 0)
            {
                spriteMyBattleResultDraw.gameObject.SetActive(true);
                spriteRivalBattleResultDraw.gameObject.SetActive(true);

                spriteRivalBattleResultDraw.spriteName = "img_draw";
                spriteMyBattleResultDraw.spriteName = "img_draw";
            }
            else
            {
                transformRivalWin.gameObject.SetActive(true);
            }
            StartCoroutine(SetBattleVideoTrue());
        }

        /// <summary>
        /// Runs one second after the result effect. Recording is stopped and the video panel shown
        /// only on devices that support recording, with the video setting on and outside playback.
        /// Setting animationEnds at the end is what unlocks the close and lineup buttons.
        /// </summary>
        IEnumerator SetBattleVideoTrue()
        { 
            yield return  new WaitForSeconds(1.0f);
            if (ScreenRecordManager.Instance.IsRecordingSupported)
            {
                if (SettingsData.Instance.IsOpenBattleVideo && UIBattleHud.IsPlayBack == false)
                {
                    ScreenRecordManager.Instance.StoppedBattleRecording();
                    BattleVideoObj.SetActive(true);
                }
            }

            // Only a decisive result plays a win particle burst; a draw (0) plays none.
            if (mCastringParams.battleResult == 1)
            {
				particleMyWin.gameObject.SetActive(true);
                particleMyWin.Play();
            }
            else if (mCastringParams.battleResult == -1)
            {
				particleRivalWin.gameObject.SetActive(true);
                particleRivalWin.Play();
            }
            animationEnds = true;
            
        }
			   

        /// <summary>
        /// My plays two star effect.
        /// </summary>
        /// <returns>The play two star effect.</returns>
        IEnumerator MyPlayTwoStarEffect()
        {
            yield return new WaitForSeconds(0.5f);

            SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleendStar02Once);
            tfEffectMyTwoStar.gameObject.SetActive(true);
           
            yield return new WaitForSeconds(1.0f);
            if (myStarsMost == true)
                PlayBattleResultEffect();
        }

        /// <summary>
        /// My plays three star effect.
        /// </summary>
        /// <returns>The play three star effect.</returns>
        IEnumerator MyPlayThreeStarEffect()
        {
            yield return new WaitForSeconds(0.5f);

			SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleendStar02Once);
			tfEffectMyTwoStar.gameObject.SetActive(true);
            
            yield return new WaitForSeconds(0.5f);

			SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleendStar03Once);
			tfEffectMyThreeStar.gameObject.SetActive(true);

            yield return new WaitForSeconds(1.0f);
            if (myStarsMost == true)
                PlayBattleResultEffect();
        }

        /// <summary>
        /// Rivals play one star effect.
        /// </summary>
        /// <returns>The play one star effect.</returns>
        IEnumerator RivalPlayOneStarEffect()
        {
            yield return new WaitForSeconds(0.5f);
            if (myStarsMost == false)
                PlayBattleResultEffect();
        }

        /// <summary>
        /// Rivals play two star effect.
        /// </summary>
        /// <returns>The play two star effect.</returns>
        IEnumerator RivalPlayTwoStarEffect()
        {

            yield return new WaitForSeconds(0.5f);
            tfEffRivalTwoStar.gameObject.SetActive(true);

            yield return new WaitForSeconds(1.0f);
            if (myStarsMost == false)
                PlayBattleResultEffect();
        }

        /// <summary>
        /// Rivals play three star effect.
        /// </summary>
        /// <returns>The play three star effect.</returns>
        IEnumerator RivalPlayThreeStarEffect()
        {
            // The three-star object is enabled here, but the one-star object was already enabled
            // by PlayStarAnimation before this coroutine started.
            yield return new WaitForSeconds(0.5f);
            tfEffRivalTwoStar.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            tfEffRivalThreeStar.gameObject.SetActive(true);

            yield return new WaitForSeconds(1.0f);
            if (myStarsMost == false)
                PlayBattleResultEffect();
        }

        /// <summary>
        /// Fills the coin and mineral amounts and the daily-limit note from the local reward and
        /// its two limit flags.
        /// </summary>
        private void SetRewardContent()
        {
            int leagueCoinGainLimit = DataBase.Instance.GetLeagueData(mLocalPlayer.LeagueLevel).GoldGainTimesDaily;
            int leagueHonorGainLimit = DataBase.Instance.GetLeagueData(mLocalPlayer.LeagueLevel).HonorGainTimesDaily;
            int leagueMineralGainLimit = mLocalPlayer.Mineral;
            int leagueSilverGainLimit = SailCraftGlobalConfig.Instance.mineralLimit;
            bool coinHasReachLimit = mLocalPlayerReward.goldGainTimesReachLimit;  //金幣的獲取是否已到達今日的上限    

            bool mineralHasReachLimit = mLocalPlayerReward.mineralGainReachLimit;  //礦石的獲取是否已到達今日的上限

            labelCoin.text = string.Format("+{0}", mLocalPlayerTurnData.reward.coin);
            // An icon is greyed and its amount turned red only when the amount is 0 and its limit
            // flag is set. A zero amount with the flag clear stays white as "+0".
            if (mLocalPlayerTurnData.reward.coin == 0 && coinHasReachLimit)
            {
                spriteCoinReward.grey = true;
                labelCoin.color = ColorUtils.red;
            }
            else
            {
                spriteCoinReward.grey = false;
                labelCoin.color = Color.white;
            }


            labelMineral.text = string.Format("+{0}", mLocalPlayerTurnData.reward.mineral);
            if (mLocalPlayerReward.mineral == 0 && mineralHasReachLimit)
            {
                spriteMineralReward.grey = true;
                labelMineral.color = ColorUtils.red;

            }
            else
            {
                spriteMineralReward.grey = false;
                labelMineral.color = Color.white;
            }

            // The note is built with the mineral line first and the coin line second, joined by a
            // newline only when both limits are hit, so a single limit gives one line with no
            // trailing break.
            if (coinHasReachLimit || mineralHasReachLimit) //金幣的獲取是否已到達今日的上限     //礦石的獲取是否已到達今日的上限
            {
                labelResourcesLimit.gameObject.SetActive(true);
                StringBuilder sb = new StringBuilder(string.Empty);
                if (mineralHasReachLimit)
                {
                    sb.Append(string.Format("{0}", MyLocalization.GetString("text_mineral_resources_limit")));
                }

                if (coinHasReachLimit)
                {
                    if (mineralHasReachLimit)
                        sb.Append("\n");
                    sb.Append(string.Format("{0}", MyLocalization.GetString("text_coin_resources_limit")));
                }
                labelResourcesLimit.text = sb.ToString();
            }

            else
            {
                labelResourcesLimit.gameObject.SetActive(false);
            }

        }


        #region button

        public void OnShareButttonClick()
        {
			ScreenRecordManager.Instance.ShareVideo();
        }

        public void OnVideoButtonClick()
        {          
            
        }
        /// <summary>
        /// Ignored until the star and result animations end. The pushed lineup view receives the
        /// same lobby state used when leaving, so rewards still reach the lobby from there.
        /// </summary>
        public void OnLookRivalLineUpButtonClick()
        {
			if (animationEnds == false)
				return;
            UIMgr.Instance.Push("UIViewRivalLineup", null, false,NewLobbyState());
        }

        /// <summary>
        /// Leaves through the battle transition, carrying the reward amounts from NewLobbyState.
        /// </summary>
        private void BackToHometowm()
        {
            UIBattleTransition.Instance.BackToHometown(NewLobbyState());
        }
			
        /// <summary>
        /// The gate flag is cleared on the first accepted tap, so a second tap during the
        /// transition is ignored. Live PvP battles report the tutorial close step when a splash or
        /// second tutorial battle is running and then open the league reward stage; friend battles
        /// and playbacks leave directly.
        /// </summary>
        public void OnCloseButtonClick()
        {
			if (animationEnds == false)
				return;
            animationEnds = false;
            if (mBattleResult == BattleResultEnum.PVPResult && UIBattleHud.IsPlayBack == false)
            {
                if (GameStateMachine.Instance.InGuide && TuitionMgr.Instance.CurrentTuition != null)
                {
                    if (TuitionMgr.Instance.CurrentTuition is TuitionSplashBattle)
                    {
						int tuitionStepID = 28;
						SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(tuitionStepID, "close_ui_battle_rating_splash");
						TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(tuitionStepID);
                    }
                    else if (TuitionMgr.Instance.CurrentTuition is TuitionSecondBattle)
                    {
						int tuitionStepId = 50;
						SDKBridge.Instance.OnEventTuitionSecondBattleBehavior(tuitionStepId, "close_ui_battle_rating_second");
						TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(tuitionStepId);
                    }
                }

                ShowLeagueRewards();    
				mBattleResultShowState = BattleResultShowState.ShowLeagueReward;
            }
            else 
            {
				if (GameStateMachine.Instance.InGuide && OnTapToExitBattleInGuideState != null)
				{
					OnTapToExitBattleInGuideState();
				}
				else
					BackToHometowm();
            }
        }

        /// <summary>
        /// Swaps the stats panel for the league panel with the trophy and the two reward icons
        /// hidden; the coroutine reveals them in order later. The league icon starts at scale 1.7
        /// and shrinks to 0.9 over 0.3 seconds, and LeagueShowTrophyAndRewards settles it at 1.
        /// </summary>
        private void ShowLeagueRewards()
        {
            gameObjectBattleSettlement.SetActive(false);
            gameObjectLeague.SetActive(true);
            gameObjectLeagueReward.SetActive(true);
            transformTrophy.gameObject.SetActive(false);
            gameObjectLeagueRewardContent.SetActive(true);
            transformMineralReward.gameObject.SetActive(false);
            transformCoinReward.gameObject.SetActive(false);
            LeagueModel currentLegueModel = mLocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLocalPlayer.LeagueLevel);
            spriteLeagueIcon.alpha = 1;
            spriteLeagueIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + currentLegueModel.Protype.Icon);

            SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleEndLeagueIconOnce);

            spriteLeagueIcon.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);

            spriteLeagueIcon.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.3f).SetEase(Ease.InExpo);

            // The slider is the medal progress inside the current league's range. For example,
            // RangeFrom 400, PromotionLine 800 and 600 medals give (600 - 400) / (800 - 400) =
            // 0.5.
            sliderTrophy.value = (float)(mLocalPlayer.MedalNum - currentLegueModel.Protype.RangeFrom) / (float)(currentLegueModel.Protype.PromotionLine - currentLegueModel.Protype.RangeFrom);

            ShowLeagueIconEffect(currentLegueModel, spriteLeagueIcon);

            // The target adds this battle's medal change and is clamped to 0–1. With the numbers
            // above and +30 medals it is 230 / 400 = 0.575, and 790 medals plus 30 gives 1.025,
            // which clamps to 1.
            float sliderTrophyEndValue = (float)(mLocalPlayer.MedalNum + mLocalPlayerReward.medal - currentLegueModel.Protype.RangeFrom) / (float)(currentLegueModel.Protype.PromotionLine - currentLegueModel.Protype.RangeFrom);
            if (sliderTrophyEndValue > 1)
            {
                sliderTrophyEndValue = 1;
            }
            if (sliderTrophyEndValue < 0)
            {
                sliderTrophyEndValue = 0;
            }

            // At or above the settlement medal count the bar is not used: both slider values
            // become 0, the denominator is hidden and the count is centred in a widened label.
            if (mLocalPlayer.MedalNum >= SailCraftGlobalConfig.Instance.settlementLeagueMedal)
            {
                spriteTrophy.spriteName = leagueTrophy;
                sliderTrophyEndValue = 0;
                sliderTrophy.value = 0;
                labelMyTrophyDenominator.gameObject.SetActive(false);
                labelMyTrophyMolecular.pivot = UIWidget.Pivot.Center;
                labelMyTrophyMolecular.transform.localPosition = Vector3.zero;
                labelMyTrophyMolecular.width = 420;
                labelMyTrophyMolecular.text = mLocalPlayer.MedalNum.ToString();
            }
            else
            {
                spriteTrophy.spriteName = trophy;
                labelMyTrophyMolecular.pivot = UIWidget.Pivot.Right;
                labelMyTrophyMolecular.transform.localPosition = new Vector3(-10, 0, 0);
                labelMyTrophyMolecular.width = 220;
                labelMyTrophyMolecular.text = mLocalPlayer.MedalNum.ToString();
                labelMyTrophyDenominator.gameObject.SetActive(true);
                labelMyTrophyDenominator.text = string.Format("/{0}", currentLegueModel.Protype.PromotionLine);
            }

            // The counted number stops at the promotion line; for example, 790 + 30 with a line of
            // 800 counts up to 800, not 820.
            int endTrophyNum = mLocalPlayer.MedalNum + mLocalPlayerReward.medal;
            if (mLocalPlayer.MedalNum + mLocalPlayerReward.medal >= currentLegueModel.Protype.PromotionLine)
            {
                endTrophyNum = currentLegueModel.Protype.PromotionLine;
            }

            StartCoroutine(LeagueShowTrophyAndRewards(sliderTrophyEndValue, currentLegueModel, endTrophyNum));

        }


        /// <summary>
        /// Spawns the league-specific effect prefab on the given icon and sorts it in front of that
        /// widget within this node's panel. Any earlier effect is despawned first, so at most one
        /// is tracked.
        /// </summary>
        private void ShowLeagueIconEffect(LeagueModel currentLegueModel, UIWidget iconWidget)
        {
            if (mLeagueIconEffect != null)
            {
                VO<UIFXSpawnPool>.It.DespawnFX(mLeagueIconEffect);
            }
            mLeagueIconEffect = VO<UIFXSpawnPool>.It.SpawnFXToPoint("UIEffect/prefab/" + currentLegueModel.Protype.BattleSettlementIconEffect, iconWidget.transform);
            if (mLeagueIconEffect != null)
            {
                SetUIFXSort(mLeagueIconEffect, iconWidget.GetComponent<UIWidget>(), gameObject.GetComponent<UIPanel>());
            }
        }

        /// <summary>
        /// AddMissingComponent reuses an existing sort behaviour on the effect. The effect is
        /// registered with the panel and sorted at once so that it draws in front of the referenced
        /// widget.
        /// </summary>
        private void SetUIFXSort(Transform fxTransform, UIWidget referToWidget, UIPanel referToPanel)
        {
            UIEffectSortBehavior fxSortObject = NGUITools.AddMissingComponent<UIEffectSortBehavior>(fxTransform.gameObject);
            fxSortObject.widgetInFrontOfMe = referToWidget;
            fxSortObject.panel = referToPanel;
            referToPanel.AddUISort(fxSortObject);
            fxSortObject.UpdateSortUI();
        }

        /// <summary>
        /// Timeline from the start of the stage: the icon settles at 0.35 seconds, the mineral icon
        /// pops from scale 2 at 0.35, the coin icon at 0.85, the trophy appears at 1.35 and the
        /// change label at 1.55. Any slider tween then takes another 1.5 seconds.
        /// </summary>
        IEnumerator LeagueShowTrophyAndRewards(float sliderTrophyEndValue, LeagueModel currentLegueModel, int endTrophyNum)
        {
            yield return new WaitForSeconds(0.3f);
            spriteLeagueIcon.transform.DOScale(Vector3.one, 0.05f);
            
            yield return new WaitForSeconds(0.05f);
            string titleBgName = string.Empty;
            int leagueLevel = currentLegueModel.Protype.Id;
            UIUtils.GetLeagueBgEffectAndTitleName(leagueLevel, out titleBgName);
            spriteLeagueTitleBg.gameObject.SetActive(true);
            spriteLeagueTitleBg.spriteName = titleBgName;

            labelLeagueTitle.gameObject.SetActive(true);
            labelLeagueTitle.text = MyLocalization.GetString(currentLegueModel.Protype.Name);


            transformMineralReward.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBattleEndSeastoneOnce);
            transformMineralReward.localScale = new Vector3(2f, 2f, 2f);
            transformMineralReward.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutExpo);
            yield return new WaitForSeconds(0.5f);
            transformCoinReward.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxMenuCollectcoin02Once);
            transformCoinReward.localScale = new Vector3(2f, 2f, 2f);
            transformCoinReward.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutExpo);
            yield return new WaitForSeconds(0.5f);
            transformTrophy.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.2f);
            labelTrophyChangeNum.gameObject.SetActive(true);
            if (mLocalPlayerTurnData.haveLeagueSeason)
            {
                labelLeagueSeaSon.gameObject.SetActive(true);
            }
            AppLogger.Info(string.Format(" mLocalPlayer.MedalNum == {0}, mLocalPlayerReward.medal == {1}", mLocalPlayer.MedalNum, mLocalPlayerReward.medal));
            // The progress effect shows when the bar starts or ends off zero and the medal change
            // is not negative, so a loss never shows it.
            if ((sliderTrophy.value != 0 || sliderTrophyEndValue != 0) && mLocalPlayerReward.medal >= 0)
            {
                gameObjectProgressEffect.SetActive(true);
            }

            if (sliderTrophy.value != 0 || sliderTrophyEndValue != 0 || mLocalPlayerReward.medal != 0)
            {
                // The slider and counter tween only when the medal change is non-zero. A gain
                // plays the win loop and a loss the lose loop; the loop is stopped after the
                // 1.5-second tween.
                if (mLocalPlayerReward.medal != 0)
                {

                    string sliderTrophySoundEffect = AudioClipConstant.SfxBattleEndWinTrophyLoop;
                    if (mLocalPlayerReward.medal > 0)
                    {
                        sliderTrophySoundEffect = AudioClipConstant.SfxBattleEndWinTrophyLoop;
                    }
                    else if (mLocalPlayerReward.medal < 0)
                    {
                        sliderTrophySoundEffect = AudioClipConstant.SfxBattleEndLoseTrophyLoop;
                    }

                    DOTween.To(() => sliderTrophy.value, x => sliderTrophy.value = x, sliderTrophyEndValue, 1.5f);
                    DOTween.To(() => Convert.ToInt32(labelMyTrophyMolecular.text), x => labelMyTrophyMolecular.text = x.ToString(), endTrophyNum, 1.5f);
                    SoundManager.Instance.PlaySoundEffect(sliderTrophySoundEffect,true);
                    yield return new WaitForSeconds(1.5f);
                    SoundManager.Instance.StopSoundEffect(sliderTrophySoundEffect);
                }
            }

            // The rating popup needs all of the following: no tutorial running, a local win, no
            // league change, the current time past the stored TipTime (which reads as "0" when
            // unset), no earlier review action, and at least four PvP wins.
            if (!TuitionMgr.Instance.IsInTuition && mCastringParams.battleResult == 1 && mLocalPlayerTurnData.LeagueLevelChange == 0 && TimeUtils.GetTimeStamp() >= Convert.ToInt64(PlayerPrefs.GetString("TipTime", "0")) && !ShareData.Instance.LocalPlayer.HasDoneAppReviewAction && ShareData.Instance.LocalPlayer.WinPvpTimes >= 4)
            {
                gameObjectPopLikeOurGame.SetActive(true);
            }
            // Set last, so a tap on the league background is accepted only after the popup
            // decision and every tween wait are over.
            leagueRewardAnimationEnds = true;
        }

        public void OnLeagueRewardsBgClick()
        {
			// The flag is cleared on the first accepted tap, and the tutorial reward-close step is
			// reported before the next stage is chosen.
			if (leagueRewardAnimationEnds == false)
				return;
            leagueRewardAnimationEnds = false;
            if (GameStateMachine.Instance.InGuide && TuitionMgr.Instance.CurrentTuition != null)
            {
                if (TuitionMgr.Instance.CurrentTuition is TuitionSplashBattle)
                {
					int tuitionStepID = 29;
					SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(tuitionStepID, "close_ui_battle_reward_splash");
					TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(tuitionStepID);
                }
                else if (TuitionMgr.Instance.CurrentTuition is TuitionSecondBattle)
                {
					int tuitionStepID = 51;
					SDKBridge.Instance.OnEventTuitionSecondBattleBehavior(tuitionStepID, "close_ui_battle_reward_second");
					TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(tuitionStepID);
                }
            }

            // LeagueLevelChange holds the league level after the battle, with 0 meaning no change.
            // From level 5, a value of 6 promotes, 4 demotes, and 0 or 5 leaves the screen.
            if (mLocalPlayerTurnData.LeagueLevelChange != 0 && mLocalPlayerTurnData.LeagueLevelChange > mLocalPlayer.LeagueLevel)
            {
                ShowLeagueUpOrDown(true);
				mBattleResultShowState = BattleResultShowState.ShowLeaguePromotion;
            }
            else if (mLocalPlayerTurnData.LeagueLevelChange != 0 && mLocalPlayerTurnData.LeagueLevelChange < mLocalPlayer.LeagueLevel)
            {
                ShowLeagueUpOrDown(false);
				mBattleResultShowState = BattleResultShowState.ShowLeagueDemotion;
            }
            else
            {
				if (GameStateMachine.Instance.InGuide && OnTapToExitBattleInGuideState != null)
				{
					OnTapToExitBattleInGuideState();
				}
				else
					BackToHometowm();
            }
        }

        /// <summary>
        /// Builds the promotion or demotion stage. endLegueModel is the league being entered and
        /// asLegueModel the league being left. The old icon fades out over one second while the new
        /// league's icon, title, alias and tip are shown.
        /// </summary>
        private void ShowLeagueUpOrDown(bool isUp)
        {
            string leagueUpDownSoundEffect = AudioClipConstant.SfxLeagueDemoteOnce;
            string leagueUpDownSoundEffect2 = AudioClipConstant.SfxBattleEndLeagueLevelDownOnce;
            SetLeagueIconBgEffectDefault();
            gameObjectLeagueRewardContent.SetActive(false);
            boxColliderLeagueUpOrDown.enabled = true;
            transformTrophy.gameObject.SetActive(false);
            LeagueModel endLegueModel = mLocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLocalPlayerTurnData.LeagueLevelChange);
            LeagueModel asLegueModel = mLocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLocalPlayer.LeagueLevel);
            float sliderTrophyEndValue;
            // These slider positions are fixed, not derived from medals: a promotion animates the
            // bar from 0 to 0.4 and a demotion from 1 to 0.8.
            if (isUp)
            {
                sliderTrophy.value = 0;
                sliderTrophyEndValue = 0.4f;
                leagueUpDownSoundEffect = AudioClipConstant.SfxLeaguePromoteOnce;
                leagueUpDownSoundEffect2 = AudioClipConstant.SfxBattleEndLeagueLevelUpOnce;
            }
            else
            {
                sliderTrophy.value = 1;
                sliderTrophyEndValue = 0.8f;
                leagueUpDownSoundEffect = AudioClipConstant.SfxLeagueDemoteOnce;
                leagueUpDownSoundEffect2 = AudioClipConstant.SfxBattleEndLeagueLevelDownOnce;
            }


            // Uses the medal count after the battle. In the settlement range the bar target
            // becomes 0 and the counter starts from the old league's promotion line; otherwise it
            // starts from the pre-battle count over the new league's line.
            if (mLocalPlayer.MedalNum + mLocalPlayerReward.medal >= SailCraftGlobalConfig.Instance.settlementLeagueMedal)
            {
                spriteTrophy.spriteName = leagueTrophy;
                sliderTrophyEndValue = 0;
                labelMyTrophyDenominator.gameObject.SetActive(false);
                labelMyTrophyMolecular.pivot = UIWidget.Pivot.Center;
                labelMyTrophyMolecular.transform.localPosition = Vector3.zero;
                labelMyTrophyMolecular.width = 420;
                labelMyTrophyMolecular.text = asLegueModel.Protype.PromotionLine.ToString();
            }
            else
            {
                spriteTrophy.spriteName = trophy;
                labelMyTrophyMolecular.pivot = UIWidget.Pivot.Right;
                labelMyTrophyMolecular.transform.localPosition = new Vector3(-10, 0, 0);
                labelMyTrophyMolecular.width = 220;
                labelMyTrophyMolecular.text = mLocalPlayer.MedalNum.ToString();
                labelMyTrophyDenominator.gameObject.SetActive(true);
                labelMyTrophyDenominator.text = string.Format("/{0}", endLegueModel.Protype.PromotionLine);
            }

            // The counter runs to the post-battle medal total, for example 780 + 30 = 810, without
            // the promotion-line cap used in ShowLeagueRewards.
            StartCoroutine(LeagueUpOrDownShowTrophySlider(sliderTrophyEndValue, mLocalPlayer.MedalNum + mLocalPlayerReward.medal, isUp));

            SetLeagueTitleAndBgEffect(endLegueModel);
            labelLeagueTip.gameObject.SetActive(true);
            labelLeagueAlias.gameObject.SetActive(true);
            labelLeagueAlias.text = MyLocalization.GetString(endLegueModel.Protype.NickName);
            if (isUp)
            {
                spriteLeagueUp.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + endLegueModel.Protype.Icon);
                transformLeagueUp.gameObject.SetActive(true);
                labelLeagueTip.color = ColorUtils.orange;
                labelLeagueTip.text = MyLocalization.GetString("text_congratulation_promotion");
                ShowLeagueIconEffect(endLegueModel, spriteLeagueUp);
            }
            else
            {
                spriteLeagueDown.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + endLegueModel.Protype.Icon);
                transformLeagueDown.gameObject.SetActive(true);
                labelLeagueTip.color = Color.white;
                labelLeagueTip.text = MyLocalization.GetString("text_demotion");
                ShowLeagueIconEffect(endLegueModel, spriteLeagueDown);

            }

            StartCoroutine(ShowLeagueTitleEffect(isUp));
            SoundManager.Instance.PlaySoundEffect(leagueUpDownSoundEffect);
            SoundManager.Instance.PlaySoundEffect(leagueUpDownSoundEffect2);
            DOTween.To(() => spriteLeagueIcon.alpha, x => spriteLeagueIcon.alpha = x, 0, 1);
        }

        /// <summary>
        /// The title effect appears 1.8 seconds into the stage, and fireworks follow 0.7 seconds
        /// later only for a promotion.
        /// </summary>
        IEnumerator ShowLeagueTitleEffect(bool leagueUp)
        {
            yield return new WaitForSeconds(1.8f);
            gameObjectLeagueTilteEffect.SetActive(true);
            yield return new WaitForSeconds(0.7f);

            if (leagueUp)
            {
                SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxSeasonEndFireworksOnce);
            }
        }

        /// <summary>
        /// Starts 1.5 seconds into the stage and hides the change label while the trophy row
        /// returns. Only a promotion with a non-zero bar target plays the win loop with the
        /// progress effect; demotions and promotions into the settlement range use the lose loop.
        /// </summary>
        IEnumerator LeagueUpOrDownShowTrophySlider(float sliderTrophyEndValue, int endTrophyNum, bool leagueUp)
        {
            yield return new WaitForSeconds(1.5f);

            transformTrophy.gameObject.SetActive(true);
            labelTrophyChangeNum.gameObject.SetActive(false);

            string sliderTrophySoundEffect = AudioClipConstant.SfxBattleEndWinTrophyLoop;
            if (leagueUp && sliderTrophyEndValue != 0)
            {
                sliderTrophySoundEffect = AudioClipConstant.SfxBattleEndWinTrophyLoop;

                gameObjectProgressEffect.SetActive(true);
            }
            else
            {
                sliderTrophySoundEffect = AudioClipConstant.SfxBattleEndLoseTrophyLoop;

                gameObjectProgressEffect.SetActive(false);
            }

            DOTween.To(() => Convert.ToInt32(labelMyTrophyMolecular.text), x => labelMyTrophyMolecular.text = x.ToString(), endTrophyNum, 1.0f);
            DOTween.To(() => sliderTrophy.value, x => sliderTrophy.value = x, sliderTrophyEndValue, 1f);
            SoundManager.Instance.PlaySoundEffect(sliderTrophySoundEffect,true);

            // The wait is 0.3 seconds longer than the 1-second tweens, so the loop sound stops and
            // the tap unlocks only after both tweens end.
            yield return new WaitForSeconds(1.3f);

            SoundManager.Instance.StopSoundEffect(sliderTrophySoundEffect);
            leagueUpOrDownAnimationEnds = true;
        }

        /// <summary>
        /// Sets the title sprite and name for the given league and activates one background
        /// particle set by league Id: 1–11, 12–21, or exactly 22. Any other Id activates none.
        /// Nothing is turned off here, so SetLeagueIconBgEffectDefault must run first.
        /// </summary>
        private void SetLeagueTitleAndBgEffect(LeagueModel currentLegueModel)
        {
            string titleBgName = string.Empty;
            int leagueLevel = currentLegueModel.Protype.Id;

            UIUtils.GetLeagueBgEffectAndTitleName(leagueLevel, out titleBgName);
            spriteLeagueTitleBg.spriteName = titleBgName;
            labelLeagueTitle.text = MyLocalization.GetString(currentLegueModel.Protype.Name);

            if (leagueLevel > 0 && leagueLevel <= 11)
            {
                particleLeagueBg.gameObject.SetActive(true);
                particleLeagueBg.Play();
            }
            else if (leagueLevel > 11 && leagueLevel <= 21)
            {
                particleLeagueBg2.gameObject.SetActive(true);
                particleLeagueBg2.Play();
            }
            else if (leagueLevel == 22)
            {
                particleLeagueBg3.gameObject.SetActive(true);
                particleLeagueBg3.Play();
            }
        }

        public void OnLeagueUpOrDownBgClick()
        {
            if (leagueUpOrDownAnimationEnds == false)
                return;

            // Only the second tutorial battle reports a step for closing this stage.
            if (GameStateMachine.Instance.InGuide && TuitionMgr.Instance.CurrentTuition != null && TuitionMgr.Instance.CurrentTuition is TuitionSecondBattle) 
            {
				int tuitionStepID = 52;
				SDKBridge.Instance.OnEventTuitionSecondBattleBehavior(tuitionStepID, "close_ui_league_level_up");
				TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(tuitionStepID);
            }

            // A promotion chest, when the reward carries one, takes priority over leaving. That
            // path keeps leagueUpOrDownAnimationEnds set and relies on the chest collider instead.
            if (mLocalPlayerReward.hasRewardChest)
            {
                ShowLeaguePromotionChest();
				mBattleResultShowState = BattleResultShowState.ShowLeaguePromotionChest;
            }
            else
            {
				if (GameStateMachine.Instance.InGuide && OnTapToExitBattleInGuideState != null)
				{
					OnTapToExitBattleInGuideState();
				}
				else
				{
					// Cleared so a second tap during the transition is ignored; the guide hook above
					// leaves the screen only on the tap after it, so that path keeps the flag.
					leagueUpOrDownAnimationEnds = false;
					BackToHometowm();
				}
            }

        }

        /// <summary>
        /// Replaces the league reward panel with the chest panel for the league just reached. The
        /// chest sprite comes from that league's promotion reward prototype, and the chest tap
        /// collider is enabled so the chest can be claimed.
        /// </summary>
        private void ShowLeaguePromotionChest()
        {
            gameObjectLeagueReward.SetActive(false);
            gameObjectLeguaePromotionChest.SetActive(true);
            labelLeaguePromotionChestTitle.gameObject.SetActive(false);

            boxColliderLeagueChest.enabled = true;

            SetLeagueIconBgEffectDefault();
            LeagueModel endLegueModel = mLocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLocalPlayerTurnData.LeagueLevelChange);

            string chestId = mLocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLocalPlayerTurnData.LeagueLevelChange).Protype.PromotionReward.ChestID;
            ChestProtype chestPrototype = DataBase.Instance.GetChestProtype(chestId);
            spriteLeagueRewardChest.spriteName = chestPrototype.Icon;
            transformChestAnimation.gameObject.SetActive(true);

            SoundManager.Instance.PlaySoundEffect(AudioClipConstant.SfxBoxDropOnce);
            // 第一個聯賽
            if (0 < mLocalPlayerTurnData.LeagueLevelChange && mLocalPlayerTurnData.LeagueLevelChange <= 11)
            {
                transformChestEffect1.gameObject.SetActive(true);

            }
            else if (mLocalPlayerTurnData.LeagueLevelChange > 11 && mLocalPlayerTurnData.LeagueLevelChange <= 21)
            {
                transformChestEffect2.gameObject.SetActive(true);
            }
            else if (mLocalPlayerTurnData.LeagueLevelChange == 22)
            {
                transformChestEffect3.gameObject.SetActive(true);
            }

            transformChestEffect4.gameObject.SetActive(true);

            StartCoroutine(ShowPromotionChestLabel(endLegueModel));

            // The tap hint is hidden on this stage; the chest title appears half a second later
            // through ShowPromotionChestLabel.
            labelClickScreen.gameObject.SetActive(false);

        }

        IEnumerator ShowPromotionChestLabel(LeagueModel currentLeagueModel)
        {
            yield return new WaitForSeconds(0.5f);
            labelLeaguePromotionChestTitle.gameObject.SetActive(true);
            labelLeaguePromotionChestTitle.text = MyLocalization.GetString(currentLeagueModel.Protype.Name);
        }

        public void OnLeagueRewardChestBgClick()
        {
            // The server is asked for the promotion reward of the league just reached. The chest
            // collider is turned off on the first tap, so a repeated tap sends no second request.
            if (boxColliderLeagueChest.enabled == false)
                return;
            boxColliderLeagueChest.enabled = false;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("league_level", mLocalPlayerTurnData.LeagueLevelChange);
            NetonMsgReceiveLeaguePromotionReward msg = new NetonMsgReceiveLeaguePromotionReward(payload);
            // The reply is handled by ResponseLeaguePromotionChest, which leaves the screen on
            // failure and opens the chest on success.
            NetonUtils.SendNetonMsg(msg, ResponseLeaguePromotionChest);
        }

        void ResponseLeaguePromotionChest(NetonTalk talk)
        {
            int checkResult = UIUtils.CheckResponseSucc(talk);
            // Any non-zero check result ends the flow. The two known codes are only logged, and
            // the screen is left the same way for all failures, so the player is never stuck on
            // the chest.
            if (checkResult != 0)
            {
                if (checkResult == -1001)
                {
                    AppLogger.Info("沒有联赛晋级奖励！！");
                }
                else if (checkResult == -1002)
                {
                    AppLogger.Info("晋级奖励已领取！！");
                }
                if (GameStateMachine.Instance.InGuide && OnTapToExitBattleInGuideState != null)
                {
                    OnTapToExitBattleInGuideState();
                }
                else
                    BackToHometowm();

                return;
            }

            // The reply is read as data.chest_result. Its ship_battle list updates the local fleet
            // before the chest opens, and the playground, if present, is ended before the chest
            // screen replaces this one.
            Hashtable responsePayload = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable data = responsePayload.LoadHashtable("data");
            Hashtable chestResult = data.LoadHashtable("chest_result");

            ChestResult result = new ChestResult();
            result.Load(chestResult);

            //LoadFleet
            ArrayList resultShipB = chestResult.LoadArrayList("ship_battle");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(resultShipB);

            if (Playground.Instance != null)
            {
                Playground.Instance.GameOver();
            }
            OpenChest(result);
        }

        void OpenChest(ChestResult result)
        {
            // The preload runs through CoroutineUtil.StartMonoCoroutine rather than this
            // component's StartCoroutine.
            CoroutineUtil.StartMonoCoroutine(PreloadShips(result));
        }

        /// <summary>
        /// A loading indicator stays up while the OpenedChest builds its ship views and preloads
        /// their assets. Only then is every node popped and UIOpenChest opened. The handler is
        /// removed before it is added so that it is attached exactly once.
        /// </summary>
        IEnumerator PreloadShips(ChestResult result)
        {
            UILoading.Instance.Show("loading_chest_ship", 0,-1);
            OpenedChest openedChest = new OpenedChest();
            string chestId = mLocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLocalPlayerTurnData.LeagueLevelChange).Protype.PromotionReward.ChestID;
            openedChest.leagueLevel = mLocalPlayerTurnData.LeagueLevelChange;
            openedChest.ChestProtype = DataBase.Instance.GetChestProtype(chestId);
            openedChest.ChestResult = result;
            openedChest.ComeFromShop = false;
            openedChest.CreateShipView();
            yield return CoroutineUtil.StartMonoCoroutine(openedChest.PreLoadShipAssets());

            UILoading.Instance.Hide("loading_chest_ship");
            UIMgr.Instance.PopAllAndOpen("UIOpenChest", null, openedChest);
            if (UIOpenChest.Instance != null)
            {
                UIOpenChest.Instance.onCloseNode -= ChangeGameState;
                UIOpenChest.Instance.onCloseNode += ChangeGameState;
            }
        }

        /// <summary>
        /// Detaches itself before leaving, so it runs once per opened chest. This path calls
        /// BackToHometowm without checking the guide hook.
        /// </summary>
        private void ChangeGameState()
        {
            UIOpenChest.Instance.onCloseNode -= ChangeGameState;
            BackToHometowm();
        }

        /// <summary>
        /// 查看回放
        /// </summary>
        public void OnRePlaybackClick()
        {
            // Starts a replay for the uin held by PlaybackMenu.
            Commander.Instance.Replayback(PlaybackMenu.Instace.ViewPlayerUin);

        }

        #endregion

        /// <summary>
        /// Raises the close node event.
        /// </summary>
        public override void OnCloseNode()
        {
            // Removes the blur and hides the video panel if it was shown, then despawns the league
            // icon effect. StopAllCoroutines cancels any pending star or league timeline, so a
            // flag it would have set stays false.
            UIMgr.Instance.DismissBlur();
            if (mBattleVideoUI != null)
            {
                if (mBattleVideoUI.activeSelf)
                {
                    mBattleVideoUI.SetActive(false);
                }
            }
            VO<UIFXSpawnPool>.It.DespawnFX(mLeagueIconEffect);
            StopAllCoroutines();
            base.OnCloseNode();
        }

        /// <summary>
        /// Inits the particle effect and user interface.
        /// </summary>
        public void InitParticleEffectAndUI()
        {
            //隱藏星星特效
            tfEffectMyOneStar.gameObject.SetActive(false);
            tfEffectMyTwoStar.gameObject.SetActive(false);
            tfEffectMyThreeStar.gameObject.SetActive(false);
            tfEffRivalThreeStar.gameObject.SetActive(false);
            tfEffRivalTwoStar.gameObject.SetActive(false);
            tfEffRivalOneStar.gameObject.SetActive(false);
            //隱藏  win文字特效
            transformMyWin.gameObject.SetActive(false);
            transformRivalWin.gameObject.SetActive(false);

            //隱藏胜利的光环
            particleMyWin.gameObject.SetActive(false);
            particleRivalWin.gameObject.SetActive(false);
            gameObjectProgressEffect.SetActive(false);

            particleMyWin.Stop();
            particleMyWin.Clear();
            particleRivalWin.Stop();
            particleRivalWin.Clear();

            SetLeagueIconBgEffectDefault();
            transformLeagueUp.gameObject.SetActive(false);
            transformLeagueDown.gameObject.SetActive(false);

            //隱藏戰鬥結果
            spriteMyBattleResultDraw.gameObject.SetActive(false);
            spriteRivalBattleResultDraw.gameObject.SetActive(false);

            //隱藏评论或喜歡游戲
            gameObjectPopCommentGame.SetActive(false);
            gameObjectPopLikeOurGame.SetActive(false);

            transformChestAnimation.gameObject.SetActive(false);
            transformChestEffect1.gameObject.SetActive(false);
            transformChestEffect2.gameObject.SetActive(false);
            transformChestEffect3.gameObject.SetActive(false);
            transformChestEffect4.gameObject.SetActive(false);

            gameObjectLeagueTilteEffect.gameObject.SetActive(false);

            animationEnds = false;
            leagueRewardAnimationEnds = false;
            leagueUpOrDownAnimationEnds = false;
            gameObjectBattleSettlement.SetActive(true);
            gameObjectLeague.SetActive(false);

            gameObjectLeagueReward.SetActive(false);
            gameObjectLeguaePromotionChest.SetActive(false);
            spriteLeagueRewardChest.gameObject.SetActive(false);
            labelLeagueTip.gameObject.SetActive(false);
            labelLeagueAlias.gameObject.SetActive(false);
            labelLeagueSeaSon.gameObject.SetActive(false);
            spriteLeagueTitleBg.gameObject.SetActive(false);
            labelLeagueTip.gameObject.SetActive(false);

            // Both league colliders start disabled so that taps on league stages not yet built do
            // nothing.
            boxColliderLeagueChest.enabled = false;
            boxColliderLeagueUpOrDown.enabled = false;
        }

        /// <summary>
        /// Deactivates the three league background particle sets and also stops and clears them, so
        /// a later activation starts with no leftover particles.
        /// </summary>
        private void SetLeagueIconBgEffectDefault()
        {
            particleLeagueBg.gameObject.SetActive(false);
            particleLeagueBg2.gameObject.SetActive(false);
            particleLeagueBg3.gameObject.SetActive(false);

            particleLeagueBg.Stop();
            particleLeagueBg.Clear();
            particleLeagueBg2.Stop();
            particleLeagueBg2.Clear();
            particleLeagueBg3.Stop();
            particleLeagueBg3.Clear();
        }





        /// <summary>
        /// Always builds a NORMAL lobby state. For live battles with reward data it passes mineral,
        /// honour and coin in that order; playbacks pass no parameters.
        /// </summary>
        private LobbyState NewLobbyState()
        {
            LobbyState nextState = new LobbyState((int)EnumLobbyDisplayFromState.NORMAL);
            if (!UIBattleHud.IsPlayBack && mLocalPlayerTurnData != null && mLocalPlayerTurnData.reward != null)
            {
                nextState.parameters = new object[] { mLocalPlayerTurnData.reward.mineral, mLocalPlayerTurnData.reward.honour, mLocalPlayerTurnData.reward.coin };
            }
            return nextState;
        }




        //联赛评论
        public void OnButtonNoLikeClick()
        {
            // The server is told before anything changes; the popup closes and the review flag is
            // set only in ClosePopLikeOurGame, after a successful reply.
            RequestUserSubmitComments(ClosePopLikeOurGame);
        }

        /// <summary>
        /// Marking HasDoneAppReviewAction makes the popup condition in LeagueShowTrophyAndRewards
        /// fail in later battles.
        /// </summary>
        private void ClosePopLikeOurGame()
        {
            gameObjectPopLikeOurGame.SetActive(false);
            
			ShareData.Instance.LocalPlayer.HasDoneAppReviewAction = true;

			UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_no_like_tip_content"), Vector3.zero, Color.green, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300, true);
        }

        /// <summary>
        /// No server call here; the "like" answer only swaps the first popup for the comment
        /// prompt.
        /// </summary>
        public void OnButtonLikeClick()
        {
            gameObjectPopLikeOurGame.SetActive(false);
            gameObjectPopCommentGame.SetActive(true);
            labelCommentGame.text = MyLocalization.GetString("text_go_comment");
        }

        /// <summary>
        /// Postpones the prompt by 24 * 3600 timestamp units; a stamp of 1000 stores "87400". The
        /// review flag is left unchanged, so the popup can show again after that time.
        /// </summary>
        public void OnButtonSayLaterClick()
        {
            gameObjectPopCommentGame.SetActive(false);
            string endTime = string.Format("{0}", TimeUtils.GetTimeStamp() + 24 * 3600);//记录24小時后提示的时间戳
            PlayerPrefs.SetString("TipTime", endTime);
        }

        public void OnButtonNowCommentClick()
        {
            RequestUserSubmitComments(CallBackNowComment);
        }
		/// <summary>
		/// Runs after the server accepts the report. It closes the prompt, asks for the platform
		/// review dialog and marks the review as done.
		/// </summary>
		void CallBackNowComment()
		{
			gameObjectPopCommentGame.SetActive(false);
			RequestReview.Request();
			ShareData.Instance.LocalPlayer.HasDoneAppReviewAction = true;
		}

        public void OnButtonNotTipsClick()
        {
            // Declining further prompts also reports to the server first and only then closes the
            // prompt and sets the review flag.
            RequestUserSubmitComments(ClosePopComments);
        }

        private void ClosePopComments()
        {
            gameObjectPopCommentGame.SetActive(false);
            ShareData.Instance.LocalPlayer.HasDoneAppReviewAction = true;
        }

        /// <summary>
        /// Each rating button sends the same payload, user_bittermap with user_eappraise set to 1.
        /// Only the stored callback differs, and a newer request replaces a pending one.
        /// </summary>
        private void RequestUserSubmitComments(Action callback)
        {
            mCallbackComments = callback;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            Hashtable isScore = new Hashtable();
            isScore.Add("user_eappraise", 1);
            payload.Add("user_bittermap", isScore);
            NetonMsgUserBitterMap msg = new NetonMsgUserBitterMap(payload);
            NetonUtils.SendNetonMsg(msg, ResponseUserComments);

        }
        void ResponseUserComments(NetonTalk talk)
        {
            // On failure both popups close, but the callback does not run, so
            // HasDoneAppReviewAction stays unchanged and the prompt can return in a later battle.
            int checkResult = UIUtils.CheckResponseSucc(talk);
            if (checkResult != 0)
            {
                gameObjectPopLikeOurGame.SetActive(false);
                gameObjectPopCommentGame.SetActive(false);
                return;
            }

            if (mCallbackComments != null)
            {
                mCallbackComments();
                mCallbackComments = null;
            }

        }

    }
}
