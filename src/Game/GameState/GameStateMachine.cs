/*
 * Keeps one persistent MonoBehaviour that runs the current GameState and reacts to app lifecycle
 * events. Push only records the next state; the following Update exits the old state, enters the
 * new one, updates it, then runs at most one action from a static thread-safe queue that other
 * threads fill through AppendAction. Losing focus schedules local time notifications and regaining
 * focus cancels them. On resume after a pause, the pause length decides between a forced reconnect
 * and a heartbeat. In non-debug builds, exceptions, errors and asserts are forwarded to the SDK
 * bridge.
 */
namespace Telnenex.SailCraft.Game.GameState
{
	using UnityEngine;
	using Telnenex.SailCraft.Game.GameState;
	using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.UI;
	using MELVITIA.Neton;
	using BrainTechLLC.ThreadSafeObjects;
	using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Utils;
    using UnitySimpleNotifier;
	using System;
	using System.Collections.Generic;
    
	public class GameStateMachine : MonoBehaviour 
	{
		//如果切到后台超过12秒，则ManualReconnect。
		public const float PAUSE_DURATION_TO_RECONNECT_ON_RESUME = 12f;

		/// <summary>
		/// Static and cleared when an instance claims the singleton, so actions appended before
		/// that Awake are dropped.
		/// </summary>
		private static ThreadSafeQueue<System.Action> mActionQueue = new ThreadSafeQueue<System.Action>();
		private static GameStateMachine mInstance = null;
		private bool mIsPaused = false;
		public string currentStateName;

		public static GameStateMachine Instance
		{
			get
			{
				return mInstance;
			}
		}

		public bool IsPaused
		{
			get
			{
				return mIsPaused;
			}

			// Only pausing records the time; unpausing keeps the stamp so the resume handler can
			// measure the pause.
			private set
			{
				mIsPaused = value;

				if (mIsPaused)
				{
					mLastPauseRealtimeSinceStartUp = Time.realtimeSinceStartup;
				}
			}
		}

		/// <summary>
		/// current game state
		/// </summary>
		private GameState mCurrentState;

		/// <summary>
		/// next game state
		/// </summary>
		private GameState mNextState;

		/// <summary>
		/// 上次丢掉用户操作焦点的时间
		/// </summary>
		private System.DateTime mLastLostFocus;

		/// <summary>
		/// Gets the current game state
		/// </summary>
		public GameState Current
		{
			get
			{
				return mCurrentState;
			}
		}


		void Awake()
		{
			// The first instance becomes the singleton, hooks scene loads and survives scene
			// changes; any later instance destroys its own GameObject.
			if (mInstance == null)
			{
				mInstance = this;

				mActionQueue.Clear();

                UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;

				DontDestroyOnLoad(gameObject);
			}
			else
			{
				Destroy(gameObject);
			}

			mLastLostFocus = System.DateTime.Now;
		}
		/// <summary>
		/// Push the specified game state.
		/// </summary>
		/// <param name="state">State.</param>
		public void Push(GameState state)
		{
			mNextState = state;
		}

		/// <summary>
		/// Stays at -1 until the first pause, which makes the resume handler skip reconnect logic.
		/// </summary>
		private float mLastPauseRealtimeSinceStartUp = -1f;

		private void SwitchState()
		{
			// The old state exits before the field is replaced, so Exit always runs ahead of the
			// new state's Enter.
			if (mCurrentState !=  null)
			{
				mCurrentState.Exit();
			}

			mCurrentState = mNextState;
			mNextState = null;

			if (mCurrentState != null)
			{
				// The name is stored before Enter, so it already shows the new state while Enter
				// runs.
				currentStateName = mCurrentState.ToString();
				mCurrentState.Enter();
			}
		}

		public void Update()
		{
			if (mNextState != null)
			{
				SwitchState();
			}

			if (mCurrentState != null)
            {
				mCurrentState.Update();
			}

			System.Action action;
			// Only one queued action runs per frame; three queued actions take three frames.
			if (mActionQueue.Count > 0)
			{
				if (mActionQueue.Dequeue (out action)) 
				{
					if (action != null) 
					{
						action ();
					}
				}
			}
		}

		void OnApplicationFocus(bool focus)
		{
			LoggerSingleton<AppLogger>.Debug("OnApplicationFocus: {0}", focus);

			// Regaining focus cancels scheduled notifications; losing focus schedules them again.
			if(focus)
			{
				UnRegisterPushNotificationMessage();
			}
			else
			{
				RegisterPushNotificationMessage();
			}
		}

		/// <summary>
		/// When Application Pause
		/// iOS, aquire notification while apps are in inactive or background state
		/// Android, aquire notification while apps are in pause state
		/// This method would not be executed when iOS or Android app is quitted by users
		/// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
			LoggerSingleton<AppLogger>.Debug("OnApplicationPause: {0}", pauseStatus);

            IsPaused = pauseStatus;

            if (pauseStatus)
            {
                if (UIGuild.IsActive())
                {
                    UIGuild.Instance.ForceBatchSendGuildChatOnAppBecameBackground();
                }

                // On Android, pausing schedules the notifications here too.
                if (Application.platform == RuntimePlatform.Android)
                {
                    RegisterPushNotificationMessage();
                }
            }
            else
            {
				LoggerSingleton<AppLogger>.Debug("HandleReconnectOnApplicationResume OnApplicationPause: {0} in Android", pauseStatus);
				
				HandleReconnectOnApplicationResume();
            }
        }

    
        private void HandleReconnectOnApplicationResume()
        {
            // Resume is ignored while the guide state is current.
            if (GameStateMachine.Instance.InGuide)
            {
                return;
            }

			if (mLastPauseRealtimeSinceStartUp <= 0f) 
			{
				return;
			}

			if (!NetonClient.Instance.IsConnected)
			{
                // 不用重连，因为native层会重试
				return;
			}

			// The value is real time between pause and resume; paused at 100.0 and resumed at
			// 115.0 gives 15, which is at least 12 and forces a reconnect, while a resume at 108.0
			// gives 8 and only sends a heartbeat.
			float pauseDurationAfterResume = Time.realtimeSinceStartup - mLastPauseRealtimeSinceStartUp;

			if(pauseDurationAfterResume >= PAUSE_DURATION_TO_RECONNECT_ON_RESUME)
			{
				LoggerSingleton<AppLogger>.Debug("HandleReconnectOnApplicationResume ManualReconnect");

				//断开，直接连结。 因为Disconnect不会马上置回IsConnected = false；然后我们曾经也进入了ManualReconnect的判断中。此时IsReconnecting = IsConnecting = true；
				//移动到后台超过12秒，即认为回到前台的时候，必须立即进行连接，如果已经处于Connecting状态，将强制断掉其连接
				NetonClient.Instance.Disconnect();
				NetonMgr.Instance.ManualReconnect();
			}
			else
			{
				LoggerSingleton<AppLogger>.Debug("HandleReconnectOnApplicationResume SendHeartbeatOnApplicationResume");

				// send a heartbeat message to ensure Connection still working 防止服务器已经把网断了，但是客户端认为自己是在线的。
				NetonClient.Instance.SendHeartbeatOnApplicationResume();
			}
        }

		/// <summary>
		/// 进入到后台，将时间通知类推送消息的通知注册在本地
		/// </summary>
		private void RegisterPushNotificationMessage()
		{
			// Starts empty, so without a local player and fleet model the loop schedules nothing.
			List<Telnenex.SailCraft.Common.PushNotificationMessage> pushMessageList = new List<PushNotificationMessage>();
		
			if (ShareData.Instance.LocalPlayer != null && ShareData.Instance.LocalPlayer.FleetModel != null)
			{
				pushMessageList =  ShareData.Instance.LocalPlayer.GenerateAllTimeTaskPushNotificationMessage();
			}

			for (int i = 0; i < pushMessageList.Count; i++)
			{
				pushMessageList[i].ScheduleNotification();
			}
		}

		/// <summary>
		/// 进入到前台，将之前在本地设置的时间相关通知删掉
		/// </summary>
		private void UnRegisterPushNotificationMessage()
		{	
			// All OS notifications are cancelled first; the player's own cleanup runs only when a
			// player and fleet model exist.
			SimpleNotifier.CancelAllNotifications();

			if (ShareData.Instance.LocalPlayer != null && ShareData.Instance.LocalPlayer.FleetModel != null)
			{
    			ShareData.Instance.LocalPlayer.CancelAllTimeTaskPushNotificationMessage();
			}
		}

		void OnEnable()
		{
			Application.logMessageReceived += HandleLog;
		}

        public void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            // Removing before adding keeps one subscription after every scene load, since removing
            // an absent handler does nothing.
            Application.logMessageReceived -= HandleLog;
            Application.logMessageReceived += HandleLog;
        }

		void OnDisable()
		{
			Application.logMessageReceived -= HandleLog;
		}

		void OnDestroy()
		{
			// Only the singleton clears shared state; a duplicate destroyed in Awake leaves the
			// queue and instance untouched.
			if (mInstance == this)
			{
				mActionQueue.Clear();
				mInstance = null;
			}
		}

		void HandleLog(string condition, string stackTrace, LogType logType) 
		{
			// Debug builds do nothing with log messages; other builds forward exceptions, errors
			// and asserts with their stack trace and ignore warnings and plain logs.
			if (Debug.isDebugBuild) 
			{
				var paramList = stackTrace.Split(new char[] { '\n' });

				switch (logType) 
				{
					case LogType.Exception:
    				case LogType.Error:
					case LogType.Assert:
					{
						// do nothing
						break;
					}
					case LogType.Warning:
					{
						// do nothing
						break;
					}
					case LogType.Log:
					{
						break;
					}
				
				}

			} 
			else
			{
				switch (logType) 
				{
					case LogType.Exception:
    				case LogType.Error:
					case LogType.Assert:
					{
						Bridge.SDKBridge.Instance.OnEventException(condition, stackTrace);

						break;
					}
					case LogType.Warning:
					{
						// do nothing
						break;
					}
					case LogType.Log:
					{

						break;
					}
				}			
			}
		}

		public bool InGuide
		{
			get
			{
				// True only when the current state is a GuideState; a pushed but not yet entered
				// state does not count.
				return mCurrentState is Telnenex.SailCraft.Game.GameState.GuideState;
			}
		}

		public void OnApplicationQuit()
		{
		}

		/**
		*  Beacause Thread Object can't build any Unity UIPanels,so I build a synchronous action queue for that
		*/
		public static void AppendAction(System.Action action)
		{
			// Safe to call from any thread; the action runs later on the main thread in Update,
			// one per frame.
			mActionQueue.Enqueue(action);
		}
	}
}
