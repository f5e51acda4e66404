/*
 * Shows a matchmaking splash while the client asks the server for an online PVP opponent. On open
 * it starts a tip timer and loads a sea-surface prefab chosen by graphics quality. It then swaps
 * the main camera for a clone of the prefab's splash camera, places the local fleet's ships on the
 * prefab's marker transforms, and sends a match request. The match response, a later server push,
 * or a timeout sets mMatchRivalStatus, which HandleMatchOnlineRivalResult turns into entering
 * battle after a minimum delay, showing the cancel button, or closing. Closing undoes each setup
 * step, and the static Instance exposes the push handler.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Base;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
	using Camera = UnityEngine.Camera;
	/// <summary>
	/// Finding PVP Enemy UI. No battle pve.
	/// </summary>
	public class UIFindingEnemy : UINode
	{
		#region Public Const Variables
		/// <summary>
		/// Status codes: 1 means a rival is known and battle can start, 2 means the server will
		/// push the rival later, negatives mean failure, and 0 is the reset value used before any
		/// result arrives.
		/// </summary>
		public const int MATCH_RIVAL_SUCCEED = 1;
		public const int MATCH_RIVAL_WAIT_FOR_PUSH = 2;
		/// <summary>
		/// Minimum seconds since open, measured with realtimeSinceStartup, before battle is
		/// entered, so the splash stays up at least this long even if the match succeeds at once.
		/// </summary>
		public const float WAIT_FOR_BATTLE_INITIALIZING_DURATION_MIN = 2f;
		/// <summary>
		/// Seconds since open before the cancel button may appear; earlier requests to show it wait
		/// for the remainder.
		/// </summary>
		public const float WAIT_FOR_SHOW_CANCEL_BUTTON_DURATION = 3f;
		#endregion

		#region Public Variables
		public UIButton buttonCancelMatchOnlineRival;
		public UILabel labelTips;
		#endregion

		#region Private Variables
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; Instance and IsActive read it.
		/// </summary>
		private static UIFindingEnemy mInstance;
		private GameObject mSeaSurface;

		/// <summary>
		/// Filled in order from dummy_mothership_01 upward, so index 0 is marker 01.
		/// </summary>
		private List<Transform> mMotherShipPositionList = new List<Transform>();
		/// <summary>
		/// Three markers for the lead battleship; SpawnShips picks one by the lead ship's Hp.
		/// </summary>
		private Transform mBattleShipPosition01_2;
		private Transform mBattleShipPosition01_34;
		private Transform mBattleShipPosition01_56;
		/// <summary>
		/// Markers dummy_battleship_02 upward; entry i-1 receives the ship at sorted index i.
		/// </summary>
		private List<Transform> mOtherBattleShipPotionList = new List<Transform>();

		private int mMatchRivalStatus = 0;

		private int mShowTipIndex = 0;
		private int mLocalPlayerLevel = 1;
		/// <summary>
		/// Counts ShotTipsPeriodicity calls since the last tip change; the tip advances once it
		/// reaches 8.
		/// </summary>
		private int mCurrentTipsShowDurationInSeconds = 0;
		private string[] mTipTextArray;

		/// <summary>
		/// First the splash camera inside the sea-surface prefab, then replaced in BackUpMainCamera
		/// by its detached clone, which is what RecoverMainCamera destroys.
		/// </summary>
		private Transform mSplashCamera;
		private GameObject mMainCamera;
		/// <summary>
		/// Commander camera flags saved before being turned off and restored on close.
		/// </summary>
		private bool mEnableMoveCamera;
		private bool mEnableRotCamera;
		private bool mEnableZoomCamera;

		private float mLastOpenRealtimeSinceStartup;

		/// <summary>
		/// True while a quit request is in flight, so OnBackPressed cannot send a second one.
		/// </summary>
		private bool mBeingCancelMatchRival;
		#endregion

		#region Property, Setter And Getter
		private static string FindingHintText
		{
			get
			{
				return Localization.MyLocalization.GetString("text_searchingforopponents");
			}
		}

		public static UIFindingEnemy Instance
		{
			get { return mInstance; }
		}

		public static bool IsActive
		{
			get { return mInstance != null && mInstance.gameObject.activeInHierarchy; }
		}
		#endregion

		#region Override Inherited Methods
		/// <summary>
		/// Tips are chosen by the player's level once per component lifetime, not on each open.
		/// </summary>
		private void Awake()
		{
			mInstance = this;
			mLocalPlayerLevel = ShareData.Instance.LocalPlayer.Level;
			mTipTextArray = UIUtils.LoadTipsForPlayerLevel(mLocalPlayerLevel);
		}

		public override void OnOpenNode()
		{
			// LoadSeaSurface must run before BackUpMainCamera and SpawnShips because it sets
			// mSplashCamera and the marker lists they read.
			InitUI();
			LoadSeaSurface();
			BackUpMainCamera();
			SpawnShips();

			RegisterOnReconnectEvent();

			// Match battle player.
			RequestToMatchOnlineRivalPlayer();
			Telnenex.SailCraft.Sound.SoundManager.Instance.PlaySoundEffect("sfx_match_splash_once");
			Telnenex.SailCraft.Sound.SoundManager.Instance.StopBGM(1f);
			// Start time used by ShowCancelMatchOnlineRivalButton and StartPVPBattle to compute
			// remaining delays.
			mLastOpenRealtimeSinceStartup = Time.realtimeSinceStartup;
		}

		private void RegisterOnReconnectEvent()
		{
			if (ShareData.Instance.LocalPlayer != null)
			{
				// Removing before adding keeps exactly one subscription if the node opens again
				// without closing.
				ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
				ShareData.Instance.LocalPlayer.OnReconnect += OnReconnect;
			}
		}

		private void OnReconnect()
		{
			// A reconnect during matchmaking shows a hint and closes the node, leaving the pending
			// match.
			UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
				Localization.MyLocalization.GetString("text_reconnect_succeed_in_match_opponent"), Vector3.zero,
				ColorUtils.red, true, 50, UILabel.Effect.Shadow);

			Close();
		}

		private void UnRegisterOnReconnectEvent()
		{
			if (ShareData.Instance.LocalPlayer != null)
			{
				ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
			}
		}

		private void BackUpMainCamera()
		{
			// The original is deactivated before cloning, so the clone also starts inactive and,
			// once unparented and activated, is the only splash camera rendering.
			mSplashCamera.gameObject.SetActive(false);
			mSplashCamera = (Instantiate(mSplashCamera.gameObject) as GameObject).transform;
			mSplashCamera.transform.parent = null;
			mSplashCamera.gameObject.SetActive(true);
			mEnableMoveCamera = Commander.Instance.EnableMoveCamera;
			mEnableRotCamera = Commander.Instance.EnableRotateCamera;
			mEnableZoomCamera = Commander.Instance.EnableZoomCamera;
			Commander.Instance.EnableMoveCamera = false;
			Commander.Instance.EnableRotateCamera = false;
			Commander.Instance.EnableZoomCamera = false;
			// Camera.main is read before the main camera is deactivated; the clone later takes its
			// tag so lookups by that tag find the clone.
			mMainCamera = Camera.main.gameObject;
			mMainCamera.SetActive(false);
			// The clone is added to the raycaster's cameras so screen input is raycast through it;
			// RecoverMainCamera removes it again.
			ScreenRaycaster screenRaycaster = UserInput.Instance.GetComponent<ScreenRaycaster>();
			List<Camera> list = new List<Camera>(screenRaycaster.Cameras);
			list.Add(mSplashCamera.GetComponent<Camera>());
			screenRaycaster.Cameras = list.ToArray();
			mSplashCamera.tag = mMainCamera.tag;
		}

		private void RecoverMainCamera()
		{
			// If UserInput is missing, the clone is neither unregistered nor destroyed, but the
			// Commander flags and main camera are still restored.
			if (mSplashCamera != null && UserInput.Instance != null && UserInput.Instance.transform != null)
			{
				ScreenRaycaster screenRaycaster = UserInput.Instance.GetComponent<ScreenRaycaster>();
				List<Camera> list = new List<Camera>(screenRaycaster.Cameras);
				list.Remove(mSplashCamera.GetComponent<Camera>());
				screenRaycaster.Cameras = list.ToArray();
				// The tag is cleared before Destroy, which Unity defers to the end of the frame,
				// so the clone stops sharing the main camera's tag immediately.
				mSplashCamera.tag = "Untagged";
				Destroy(mSplashCamera.gameObject);
			}

			Commander.Instance.EnableMoveCamera = mEnableMoveCamera;
			Commander.Instance.EnableRotateCamera = mEnableRotCamera;
			Commander.Instance.EnableZoomCamera = mEnableZoomCamera;

			if (mMainCamera != null)
				mMainCamera.SetActive(true);
		}

		public override void OnCloseNode()
		{
			UnRegisterOnReconnectEvent();

			// Stops delayed cancel-button or battle-entry coroutines so none fires after close.
			StopAllCoroutines();

			mMatchRivalStatus = 0;

			buttonCancelMatchOnlineRival.gameObject.SetActive(false);

			if (TimeMgr.Instance != null)
				TimeMgr.Instance.RemoveTimer(ShotTipsPeriodicity);

			RecoverMainCamera();
			DespawnShips();
			DestroySeaSurface();
			base.OnCloseNode();
		}

		private void OnDestroy()
		{
			mInstance = null;
		}

		/// <summary>
		/// Back works only while open, with no cancel pending and the cancel button visible, so it
		/// cannot cancel before the button's delay has passed.
		/// </summary>
		protected override void OnBackPressed()
		{
			if (cycle != UICycle.Openned || mBeingCancelMatchRival)
				return;

			if (buttonCancelMatchOnlineRival.gameObject.activeSelf)
				OnButtonCancelMatchOnlineRivalClick();
		}
		#endregion

		#region Private Methods
		private void InitUI()
		{
			buttonCancelMatchOnlineRival.gameObject.SetActive(false);

			// The saved index is advanced by one so each opening starts on the next tip; e.g.
			// saved 4 with 5 tips gives (4+1) % 5 = 0.
			mShowTipIndex = SettingsData.Instance.LastTipIndex;
			mShowTipIndex++;
			if (mTipTextArray.Length > 0)
			{
				mShowTipIndex = mShowTipIndex % mTipTextArray.Length;
				labelTips.text = mTipTextArray[mShowTipIndex];
			}
			else
			{
				labelTips.text = string.Empty;
			}
			// OnCloseNode removes this timer.
			TimeMgr.Instance.AddTimer(ShotTipsPeriodicity);
		}

		private void LoadSeaSurface()
		{
			SeaSurfaceManager.Instance.DisableAllSeaSurface();

			string prefabName = GraphicQualityManager.GetInstance().GetPrefabNameByQuality("splash_group");
			mSeaSurface = (GameObject)Instantiate(AssetBundle.AssetBundleUtils.Load<GameObject>("zion.assetbundle", prefabName, false));
			// Every marker is looked up under the dummy_ship_position child.
			Transform surfacePositionGroup = mSeaSurface.transform.Find("dummy_ship_position");
			mMotherShipPositionList.Clear();
			// Collects markers 01, 02, ... until the first missing number; a gap ends the list.
			int index = 1;
			while (true)
			{
				string motherShipName = string.Format("dummy_mothership_{0:D2}", index);
				Transform motherShipTransform = surfacePositionGroup.Find(motherShipName);
				if (motherShipTransform != null)
				{
					mMotherShipPositionList.Add(motherShipTransform);

				}
				else
				{
					break;
				}
				index++;
			}
			// battleship
			mBattleShipPosition01_2 = surfacePositionGroup.Find("dummy_battleship_01_2");
			mBattleShipPosition01_34 = surfacePositionGroup.Find("dummy_battleship_01_34");
			mBattleShipPosition01_56 = surfacePositionGroup.Find("dummy_battleship_01_56");
			mOtherBattleShipPotionList.Clear();
			// Other battleship markers start at 02 because the 01 variants belong to the lead
			// ship.
			index = 2;
			while (true)
			{
				string battleShipName = string.Format("dummy_battleship_{0:D2}", index);
				Transform battleShipTransform = surfacePositionGroup.Find(battleShipName);
				if (battleShipTransform != null)
				{
					mOtherBattleShipPotionList.Add(battleShipTransform);

				}
				else
				{
					break;
				}
				index++;
			}
			// The prefab's own camera; BackUpMainCamera clones it.
			mSplashCamera = mSeaSurface.transform.Find("Camera_splash");
		}

		private void DestroySeaSurface()
		{
			mMotherShipPositionList.Clear();
			mBattleShipPosition01_2 = null;
			mBattleShipPosition01_34 = null;
			mBattleShipPosition01_56 = null;
			mOtherBattleShipPotionList.Clear();

			Destroy(mSeaSurface);
		}

		private void SpawnShips()
		{
			GameObject gameObject = ShareData.Instance.LocalFleetView.MotherShipView.SpawnShipGameObject();
			string appearance = ShipUtils.GetShipAppearanceName(ShareData.Instance.LocalPlayer.FleetModel.MotherShipModel.BaseProtype);
			// The last two characters of the mothership appearance name select its marker; e.g. a
			// name ending in "03" uses mMotherShipPositionList[2].
			int postion = int.Parse(appearance.Substring(appearance.Length - 2));
			gameObject.transform.position = mMotherShipPositionList[postion - 1].position;
			gameObject.transform.localScale = mMotherShipPositionList[postion - 1].localScale;
			gameObject.transform.rotation = mMotherShipPositionList[postion - 1].rotation;
			ShareData.Instance.LocalFleetView.MotherShipView.ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
			ShareData.Instance.LocalFleetView.MotherShipView.ShipComponent.SpawnWaveFX();

			bool isGroupPlaneSplash = false;

			List<ShipView> inFormationBattlePositionShipViewList = ShareData.Instance.LocalFleetView.InFormationBattleShipViewList;
			// Sorts the list returned by InFormationBattleShipViewList in place by descending
			// shape priority, so index 0 is the highest-priority ship and becomes the lead.
			inFormationBattlePositionShipViewList.Sort((ShipView x, ShipView y) =>
			{
				BattleShipProtype shipX = x.ShipBaseProtype as BattleShipProtype;
				BattleShipProtype shipY = y.ShipBaseProtype as BattleShipProtype;

				ShipShapeProtype s1 = DataBase.Instance.GetShipShapeProtype(shipX.Shape);
				ShipShapeProtype s2 = DataBase.Instance.GetShipShapeProtype(shipY.Shape);

				return s2.priority.CompareTo(s1.priority);
			});
			GameObject gameObject1 = inFormationBattlePositionShipViewList[0].SpawnShipGameObject();
			inFormationBattlePositionShipViewList[0].ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
			BattleShipProtype capitalBattleShip = inFormationBattlePositionShipViewList[0].ShipBaseProtype as BattleShipProtype;
			// A ship code ending in G turns on the plane splash effect.
			isGroupPlaneSplash = capitalBattleShip.ShipCode.EndsWith("G");
			// Hp 3 or 4 uses the _34 marker, 5 or 6 uses _56, and any other value uses _2.
			switch (capitalBattleShip.Hp)
			{
				case 3:
				case 4:
					gameObject1.transform.position = mBattleShipPosition01_34.position;
					gameObject1.transform.localScale = mBattleShipPosition01_34.localScale;
					gameObject1.transform.rotation = mBattleShipPosition01_34.rotation;
					break;
				case 5:
				case 6:
					gameObject1.transform.position = mBattleShipPosition01_56.position;
					gameObject1.transform.localScale = mBattleShipPosition01_56.localScale;
					gameObject1.transform.rotation = mBattleShipPosition01_56.rotation;
					break;
				default:
					gameObject1.transform.position = mBattleShipPosition01_2.position;
					gameObject1.transform.localScale = mBattleShipPosition01_2.localScale;
					gameObject1.transform.rotation = mBattleShipPosition01_2.rotation;
					break;
			}
			inFormationBattlePositionShipViewList[0].ShipComponent.SpawnWaveFX();
			// Ships beyond the marker count are not spawned; with 7 ships and 4 markers, indices 1
			// to 4 go to markers 0 to 3 and the rest stay unspawned.
			for (int i = 1; i < inFormationBattlePositionShipViewList.Count && i <= mOtherBattleShipPotionList.Count; i++)
			{
				GameObject gameObject2 = inFormationBattlePositionShipViewList[i].SpawnShipGameObject();
				inFormationBattlePositionShipViewList[i].ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
				gameObject2.transform.position = mOtherBattleShipPotionList[i - 1].position;
				gameObject2.transform.localScale = mOtherBattleShipPotionList[i - 1].localScale;
				gameObject2.transform.rotation = mOtherBattleShipPotionList[i - 1].rotation;
				inFormationBattlePositionShipViewList[i].ShipComponent.SpawnWaveFX();

				// Once any G ship is found, later ships are not checked.
				if (!isGroupPlaneSplash)
				{
					BattleShipProtype ship = inFormationBattlePositionShipViewList[i].ShipBaseProtype as BattleShipProtype;
					isGroupPlaneSplash = ship.ShipCode.EndsWith("G");
				}
			}

			if (isGroupPlaneSplash)
			{
				mSeaSurface.transform.Find("prefab_plane_splash").gameObject.SetActive(true);
			}
			else
			{
				mSeaSurface.transform.Find("prefab_plane_splash").gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Each spawned ship's scale is reset to one before despawning, undoing the marker scale
		/// SpawnShips copied onto it.
		/// </summary>
		private void DespawnShips()
		{
			if (ShareData.Instance.LocalFleetView == null)
				return;

			if (ShareData.Instance.LocalFleetView.MotherShipView != null &&
				ShareData.Instance.LocalFleetView.MotherShipView.ShipGameObjectSpawned)
			{
				ShareData.Instance.LocalFleetView.MotherShipView.ShipGameObject.transform.localScale = Vector3.one;
				ShareData.Instance.LocalFleetView.MotherShipView.DespawnShipGameObject();
			}
			for (int i = 0; i < ShareData.Instance.LocalFleetView.InFormationBattleShipViewList.Count; i++)
			{
				ShipView shipView = ShareData.Instance.LocalFleetView.InFormationBattleShipViewList[i];
				if (shipView.ShipGameObjectSpawned)
				{
					shipView.ShipGameObject.transform.localScale = Vector3.one;
				}
			}
			ShareData.Instance.LocalFleetView.DespawnInFormationBattleShips();
		}

		/// <summary>
		/// When already matched, no quit request is sent and the node stays open; otherwise a quit
		/// request is sent and the node closes on its response. Main music restarts in both cases.
		/// </summary>
		public void OnButtonCancelMatchOnlineRivalClick()
		{
			// Stops pending delayed steps so a cancelled search cannot still enter battle.
			StopAllCoroutines();

			if (mMatchRivalStatus != MATCH_RIVAL_SUCCEED)
				CancelMatchOnlineRivalPlayer();

			Sound.SoundManager.Instance.PlayBGM("bgm_main_loop", 1f);
			Sound.SoundManager.Instance.PlaySoundEffect("bgm_wave_loop", true);
		}

		#region Cancel Match Online Rival
		private void CancelMatchOnlineRivalPlayer()
		{
			mBeingCancelMatchRival = true;

			Hashtable reqParams = NetonUtils.CreatePayloadWithCommonParams();
			NetonMsgQuitOnlineBattle msg = new NetonMsgQuitOnlineBattle(reqParams);
			NetonUtils.SendNetonMsg(msg, OnCancelMatchOnlineRivalPlayerResponse, 10f,
				OnCancelMatchOnlineRivalPlayerTimeout);
		}

		/// <summary>
		/// The flag is cleared so back can try again; the node stays open after the timeout
		/// message.
		/// </summary>
		private void OnCancelMatchOnlineRivalPlayerTimeout(NetonTalk talk)
		{
			mBeingCancelMatchRival = false;

			UINetworkError.ShowMsgTimeout(talk);
		}

		private void OnCancelMatchOnlineRivalPlayerResponse(NetonTalk talk)
		{
			mBeingCancelMatchRival = false;
			Close();
		}
		#endregion

		private void ShowCancelMatchOnlineRivalButton()
		{
			// E.g. a call 1.2 s after open shows the button after a further 1.8 s.
			float loadUIDuring = Time.realtimeSinceStartup - mLastOpenRealtimeSinceStartup;
			if (loadUIDuring >= WAIT_FOR_SHOW_CANCEL_BUTTON_DURATION)
			{
				buttonCancelMatchOnlineRival.gameObject.SetActive(true);
			}
			else
			{
				float delay = WAIT_FOR_SHOW_CANCEL_BUTTON_DURATION - loadUIDuring;

				StartCoroutine(ShowCancelMatchOnlineRivalButtonDelayed(delay));
			}
		}

		private IEnumerator ShowCancelMatchOnlineRivalButtonDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);

			buttonCancelMatchOnlineRival.gameObject.SetActive(true);
		}

		private void StartPVPBattle()
		{
			// E.g. a success 0.5 s after open waits 1.5 s more before EnterBattle.
			float loadUIDuring = Time.realtimeSinceStartup - mLastOpenRealtimeSinceStartup;
			if (loadUIDuring >= WAIT_FOR_BATTLE_INITIALIZING_DURATION_MIN)
			{
				UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
			}
			else
			{
				float delay = WAIT_FOR_BATTLE_INITIALIZING_DURATION_MIN - loadUIDuring;

				StartCoroutine(StartPVPBattleDelayed(delay));
			}
		}

		private IEnumerator StartPVPBattleDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);

			UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
		}

		private void HandleMatchOnlineRivalResult()
		{
			// Dispatches on the status set by the response or push; status 0 or any positive value
			// other than 1 and 2 does nothing.
			if (mMatchRivalStatus == MATCH_RIVAL_SUCCEED)
			{
				AppLogger.Info(
					string.Format("Match rival player: {0} to start PVP", BattleProcess.Instance.RivalPlayer.Uin));

				Bridge.SDKBridge.Instance.OnEventBattleBegin(BattleType.PVP, BattleProcess.Instance.RivalPlayer.Uin);
				StartPVPBattle();
			}
			else if (mMatchRivalStatus == MATCH_RIVAL_WAIT_FOR_PUSH)
			{
				AppLogger.Info(string.Format("Has not match a rival player yet, please wait the match push"));

				ShowCancelMatchOnlineRivalButton();
			}
			else if (mMatchRivalStatus < 0)
			{
				//马上返回
				AppLogger.Warn(string.Format("Failed to match online rival player."));

				// Any negative status is normalised to -1 before the node closes.
				mMatchRivalStatus = -1;

				UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
					Localization.MyLocalization.GetString("text_match_rival_player_faild"), Vector3.zero,
					ColorUtils.red, true, 50, UILabel.Effect.Shadow);

				ShowCancelMatchOnlineRivalButton();
				Close();
			}
		}

		/// <summary>
		/// Driven by TimeMgr; because the check precedes the increment, the first change happens on
		/// the ninth call and later ones every eight calls.
		/// </summary>
		private void ShotTipsPeriodicity()
		{
			if (mCurrentTipsShowDurationInSeconds >= 8)
			{
				mCurrentTipsShowDurationInSeconds -= 8;
				mShowTipIndex++;
				if (mTipTextArray.Length > 0)
				{
					mShowTipIndex = mShowTipIndex % mTipTextArray.Length;
					labelTips.text = mTipTextArray[mShowTipIndex];

					// Only rotated tips are saved, so the next InitUI continues after the last tip
					// shown.
					SettingsData.Instance.LastTipIndex = mShowTipIndex;
				}
				else
				{
					labelTips.text = string.Empty;
				}
			}
			mCurrentTipsShowDurationInSeconds++;
		}

		#region Match Online Rival
		/// <summary>
		/// Entry point for the server's match push: it sets success and runs the battle-start path.
		/// </summary>
		public void HandleMatchOnlineRivalPlayerPushMsgReceived()
		{
			AppLogger.Info("HandleMatchRivalPlayerPushMsgReceived");
			mMatchRivalStatus = MATCH_RIVAL_SUCCEED;
			HandleMatchOnlineRivalResult();
		}

		private void RequestToMatchOnlineRivalPlayer()
		{
			Hashtable reqParams = NetonUtils.CreatePayloadWithCommonParams();
			reqParams.Add("type", "online");
			// The match request carries the match type and the player's medal count.
			reqParams.Add("medal", ShareData.Instance.LocalPlayer.MedalNum);

			NetonMsgMatch msg = new NetonMsgMatch(reqParams);
			NetonUtils.SendNetonMsg(msg, OnMatchRivalPlayerResponse, 10f, OnMatchRivalPlayerTimeout);
		}

		/// <summary>
		/// Reads data.battle_id from the failed match response and offers to resume; pressing OK
		/// sends a battle status sync for that id.
		/// </summary>
		public void HandleMatchRivalFailedWithBattleGoesOn(NetonMsg responseMsg)
		{
			Hashtable payloadHashtable = responseMsg.GetPayloadHashtable();
			Hashtable dataHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(payloadHashtable, "data");
			string goesOnBattleId = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "battle_id");

			UIMessageBox.Instance.ShowOnlyOK(Localization.MyLocalization.GetString("text_has_battle_goes_on_hint_title"),
				Localization.MyLocalization.GetString("text_has_battle_goes_on_hint"), UIMessageBox.Btn_Sure,
				delegate
				{
					Hashtable reqParams = NetonUtils.CreatePayloadWithCommonParams();
					reqParams.Add("battle_id", goesOnBattleId);
					NetonMsgSyncBattleStatus msg = new NetonMsgSyncBattleStatus(reqParams);
					NetonUtils.SendNetonMsg(msg, OnSyncBattleStatusResponse);
				});
		}

		private void OnMatchRivalPlayerResponse(NetonTalk talk)
		{
			// Responses arriving after the node has been hidden are ignored.
			if (gameObject.activeInHierarchy == false)
				return;

			// -106 (a battle goes on) leads to the resume prompt; -107 and every other negative
			// show the failure hint, request the cancel button, set -1 and close.
			int result = UIUtils.CheckResponseSucc(talk);

			if (result < 0)
			{
				if (result == -106) //a battle goes on
				{
					NetonMsg responseMsg = talk.GetResponseMsg();
					HandleMatchRivalFailedWithBattleGoesOn(responseMsg);
					return;
				}

				if (result == -107)
				{
					UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
						Localization.MyLocalization.GetString("text_match_rival_player_faild"), Vector3.zero,
						ColorUtils.red, true, 50, UILabel.Effect.Shadow);

					ShowCancelMatchOnlineRivalButton();

					mMatchRivalStatus = -1;
					Close();

					return;
				}

				UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
					Localization.MyLocalization.GetString("text_match_rival_player_faild"), Vector3.zero,
					ColorUtils.red, true, 50, UILabel.Effect.Shadow);

				ShowCancelMatchOnlineRivalButton();

				mMatchRivalStatus = -1;
				Close();
			}
			else
			{
				NetonMsgMatch responeMsg = talk.GetResponseMsg() as NetonMsgMatch;
				// On success the status comes from the match payload and is dispatched at once.
				mMatchRivalStatus = UIUtils.HandleMatchOnlineRivalPlayer(responeMsg);
				HandleMatchOnlineRivalResult();
			}
		}

		private void OnSyncBattleStatusResponse(NetonTalk talk)
		{
			// -100 shows a battle-over message and closes, other negatives show the failure hint
			// and close, and non-negative results pop all UI, flag a sync of the latest battle and
			// enter it.
			int result = UIUtils.LoadSyncBattleStatus(talk);

			if (result == -100)
			{
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
					Localization.MyLocalization.GetString("text_battleover_des"), UIMessageBox.Btn_Sure,
					null);

				Close();
			}
			else if (result < 0)
			{
				UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
					Localization.MyLocalization.GetString("text_match_rival_player_faild"), Vector3.zero,
					ColorUtils.red, true, 50, UILabel.Effect.Shadow);

				Close();
			}
			else
			{
				UIMgr.Instance.PopAll();

				BattleProcess.Instance.SetBattleFlag(BattleProcess.EnumBattleFlag.SyncLatestBattle);

				UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
			}
		}

		private void OnMatchRivalPlayerTimeout(NetonTalk talk)
		{
			// A timeout after the node is hidden is ignored; otherwise the cancel button is
			// scheduled and a timeout dialog offers retry or close.
			if (gameObject.activeInHierarchy == false)
				return;

			ShowCancelMatchOnlineRivalButton();

			AppLogger.Debug("[UIFindingEmemy] OnMatchRivalPlayerTimeout Show Retry to match hint");
			UINetworkError.ShowMsgTimeout(talk, OnMatchRivalPlayerTimeoutRetryButtonClick,
				OnMatchRivalPlayerTimeoutClose);
		}

		private void OnMatchRivalPlayerTimeoutRetryButtonClick(NetonTalk talk)
		{
			// Retry resends through Neton a new talk built from the timed-out one.
			Neton.Instance.Send(new NetonTalk(talk));
		}

		private void OnMatchRivalPlayerTimeoutClose(NetonTalk talk)
		{
			Close();
		}
		#endregion
		#endregion
	}
}
