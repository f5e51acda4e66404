/*
 * Wraps Everyplay screen recording in a MonoBehaviour singleton that persists across scenes. It
 * tracks whether a free or battle recording is running and adds the elapsed milliseconds each
 * frame. Face-camera requests wait until a permission callback arrives. Because IsCrashDevice
 * returns true, Awake never subscribes the Everyplay callbacks and IsRecordingSupported reports
 * false.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
	public class ScreenRecordManager : MonoBehaviour
	{
		public enum ScreenRecordState { Idle, FreeRecording, BattleRecording }
		/// <summary>
		/// Idle on creation. Only StartRecording moves it out of Idle; StopRecording or the
		/// RecordingStopped callback set it back.
		/// </summary>
		ScreenRecordState _recordState;
		
		static ScreenRecordManager instance;
		public bool FaceCamToggleButtonToggled;
		bool faceCamPermissionGranted;
		/// <summary>
		/// Set when FaceCamToggle had to ask for permission, so that the permission callback knows
		/// to start a session.
		/// </summary>
		bool startFaceCamWhenPermissionGranted;

		public ScreenRecordManager()
		{
		}
		
		//PUBLIC INTERFACE
		
		// Public properties

		public ScreenRecordState RecordState
		{
			get{ return _recordState; }
		}

		public bool IsRecordingSupported
		{
			get { 
				if (IsCrashDevice)
					return false;
				
				return Everyplay.IsRecordingSupported(); 
			}
		}

		public static ScreenRecordManager Instance
		{
			get
			{
				if(instance == null)
				{
					// Adding the component runs Awake immediately, which also assigns instance and
					// marks the object to survive scene loads.
					instance = new GameObject("ScreenRecordMgr").AddComponent<ScreenRecordManager>();
				}
				return instance;
			}
		}

		int _recordingTime;

		public int RecordingTime
		{
			get { return _recordingTime; }
		}

		public bool IsCrashDevice
		{
			get
			{
				return true;
			}
		}

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);

			if (!IsCrashDevice) {
				Everyplay.IsRecordingSupported();

				Everyplay.RecordingStarted += RecordingStarted;
				Everyplay.RecordingStopped += RecordingStopped;
				Everyplay.ReadyForRecording += ReadyForRecording;
				Everyplay.FaceCamRecordingPermission += FaceCamRecordingPermission;
			}

			// Puts the manager's object on layer 31, the last of Unity's 32 layers.
			gameObject.layer = 31;
		}

		void Destroy()
		{
			if (!IsCrashDevice) {
				Everyplay.RecordingStarted -= RecordingStarted;
				Everyplay.RecordingStopped -= RecordingStopped;
				Everyplay.ReadyForRecording -= ReadyForRecording;
				Everyplay.FaceCamRecordingPermission -= FaceCamRecordingPermission;
			}
		}
		
		void StartRecording (ScreenRecordState state)
		{
			// A start while a recording is already running is ignored, so the recording kind set
			// by the first caller stays in place.
			if (RecordState == ScreenRecordState.Idle){
				_recordState = state;
				Everyplay.StartRecording();
			}
		}

		void StopRecording (ScreenRecordState state)
		{
			Everyplay.StopRecording();
			_recordState = ScreenRecordState.Idle;
		}

		// Event handlers	
		void RecordingStarted()
		{
			_recordingTime = 0;
		}

		void RecordingStopped()
		{
			_recordState = ScreenRecordState.Idle;
		}

		public void ResetRecordingTime () {
			_recordingTime = 0;
		}

		void Update()
		{
			if (RecordState != ScreenRecordState.Idle) {
				// Each frame adds truncated milliseconds: at 60 fps deltaTime is about 0.0167,
				// which adds 16 rather than 16.7.
				_recordingTime += (int)(Time.deltaTime * 1000);
			}
		}

		public void StartFreeRecording () {
			// The count is reset here, and again by RecordingStarted if that callback fires.
			ResetRecordingTime();
			StartRecording(ScreenRecordState.FreeRecording);
		}
		public void StartBattleRecording () {
			ResetRecordingTime();
			StartRecording(ScreenRecordState.BattleRecording);
		}
		public void StoppedFreeRecording () {
			StopRecording (ScreenRecordState.FreeRecording);
		}
		public void StoppedBattleRecording () {
			StopRecording (ScreenRecordState.BattleRecording);
		}

		void ReadyForRecording(bool enabled)
		{
		}

		void FaceCamRecordingPermission(bool granted)
		{
			faceCamPermissionGranted = granted;
			// A session is started whenever a request is pending. The flag is cleared only once a
			// session is reported running, so a later callback tries again.
			if (startFaceCamWhenPermissionGranted) {
				Everyplay.FaceCamStartSession();
				if (Everyplay.FaceCamIsSessionRunning ()) {
					startFaceCamWhenPermissionGranted = false;
				}
			}
		}

		public void FaceCamToggle (bool isOpen) {
			// Without recorded permission this only asks for it, and isOpen is not stored in that
			// case.
			if (faceCamPermissionGranted) {
				FaceCamToggleButtonToggled = isOpen;
				
				if(FaceCamToggleButtonToggled) {
					if(!Everyplay.FaceCamIsSessionRunning ()) {
						Everyplay.FaceCamStartSession();
					}
				} else if (Everyplay.FaceCamIsSessionRunning()) {
					Everyplay.FaceCamStopSession();
				}
			} else {
				Everyplay.FaceCamRequestRecordingPermission();
				startFaceCamWhenPermissionGranted = true;
			}
		}

		public void EditVideo () {
		
			Everyplay.PlayLastRecording();

		}

		public void ShareVideo () {
		
			Everyplay.ShowSharingModal ();
			
		}

	}
}
