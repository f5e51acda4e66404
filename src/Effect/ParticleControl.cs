/*
 * Steers a ParticleSystem's particles toward a screen-space target during their last fMoveTime
 * seconds and reports progress. Each LateUpdate turns the target into a position, then
 * AdjustParticles retargets the particle velocities. Particles that come within one frame's travel
 * of the target are recorded once in mMovedParticles, and the fraction that has arrived is
 * reported through onSingleOneFinished. onFinished fires once, either when the system is no longer
 * alive or when the component is disabled. Every live instance sits in a static list so that all
 * of them can be despawned together.
 */
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;

namespace Telnenex.SailCraft.Effect
{
	using Camera = UnityEngine.Camera;
	[ExecuteInEditMode]
    public class ParticleControl : MonoBehaviour
	{
		public delegate void OnFinished ();

		public delegate void OnSingleOneFinished (float percent);

		private ParticleSystem mParticleSystem;
		public OnSingleOneFinished onSingleOneFinished;
		public Action onFinished;
		/// <summary>
		/// Both maps are keyed by the particle's randomSeed cast to int. mMovingParticles holds
		/// particles being steered; mMovedParticles holds those that reached the target.
		/// </summary>
		private Dictionary<int, ParticleSystem.Particle> mMovingParticles = new Dictionary<int, ParticleSystem.Particle>();
		private Dictionary<int, ParticleSystem.Particle> mMovedParticles = new Dictionary<int, ParticleSystem.Particle>();
		private Vector3 mTargetPos;
		private static List<ParticleControl> particleControls = new List<ParticleControl>();

		/// <summary>
		/// NaN means unset, and Awake replaces it with the screen width or height, which is the
		/// top-right corner.
		/// </summary>
		public float fTargetPosX = float.NaN;
		public float fTargetPosY = float.NaN;

		public float fMoveTime = 1.0f;

		/// <summary>
		/// 是2D 还是3D UI?
		/// </summary>
		public bool Is2D { get; set; }

		public GameObject debugObject;

		void Awake ()
		{
            particleControls.Add(this);
			if (float.IsNaN (fTargetPosX)) {
				fTargetPosX = Screen.width;
			}
			if (float.IsNaN (fTargetPosY)) {
				fTargetPosY = Screen.height;
			}
		}

		/// <summary>
		/// Clears tracking, fires onFinished if it is still set, drops both callbacks, then
		/// destroys this component, so a disabled control does not come back.
		/// </summary>
		void OnDisable ()
		{
			mMovingParticles.Clear ();
			mMovedParticles.Clear ();
			if (onFinished != null) {
				onFinished();
			}
			onFinished = null;
			onSingleOneFinished = null;
			Destroy(this);
		}

        void OnDestroy()
        {
            particleControls.Remove(this);
        }
	
		private int mTotalNum;

		public int TotalNum {
			get { return mTotalNum; }
			set { mTotalNum = value; }
		}

		// Use this for initialization
		void Start ()
		{
			mParticleSystem = GetComponent<ParticleSystem> ();

			// mTotalNum is the expected particle count: duration times rate, rounded up, minus
			// one. Example: duration 2 and rate 10 give 19. When the rate is not positive,
			// mTotalNum keeps its previous value.
			if (mParticleSystem.emission.rateOverTime.constant > 0) {
				mTotalNum = Mathf.CeilToInt (mParticleSystem.main.duration * mParticleSystem.emission.rateOverTime.constant) - 1;
			}
		}
	
		// Update is called once per frame
		void LateUpdate ()
		{
            if (Is2D == false) {
                // The 3D target is placed along the main camera's ray at half the camera-to-system
                // distance.
                float dis = Vector3.Distance (Camera.main.transform.position, mParticleSystem.transform.position) / 2;
                Ray ray = Camera.main.ScreenPointToRay (new Vector3 (fTargetPosX, fTargetPosY, 0));
				mTargetPos = ray.origin + ray.direction.normalized * dis;
			} else {
				Ray ray = UIMgr.Instance.MainUICamera.ScreenPointToRay (new Vector3 (fTargetPosX, fTargetPosY, 0));
				mTargetPos.x = fTargetPosX;
				mTargetPos.y = fTargetPosY;
				mTargetPos.z = 1.0f;
				// In local simulation space, particle positions are relative to the system's
				// transform, so the target is converted to match.
				if (mParticleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local) {
					mTargetPos = mParticleSystem.transform.InverseTransformPoint (mTargetPos);
				}
			}

			AdjustParticles ();


			bool bDoCallback = false;
			foreach (var item in mMovingParticles) {
				if (mMovedParticles.ContainsKey (item.Key) == true) {
					continue;
				}
				//粒子是否已经移动到指定位置？
				if (Vector3.Distance (item.Value.position, mTargetPos) <= item.Value.velocity.magnitude * Time.deltaTime) {
					bDoCallback = true;
					mMovedParticles.Add (item.Key, item.Value);
				}
			}
			//粒子移动回调
			if (bDoCallback == true && onSingleOneFinished != null) {
                
                // The reported percent is arrivals over mTotalNum; for example, 5 of 19 gives
                // about 0.26.
                onSingleOneFinished (mMovedParticles.Count * 1.0f / mTotalNum);
			}

			// onFinished is cleared after firing so that it runs only once.
			if (mParticleSystem.IsAlive () == false && onFinished != null) {
                onFinished();
				onFinished = null;
				onSingleOneFinished = null;
			}
		}

		/// <summary>
		/// Reads all live particles. Any particle already being steered, or with remaining lifetime
		/// at most fMoveTime, gets a velocity that covers the remaining distance exactly within
		/// that lifetime. For example, 4 units left with 0.5 s remaining gives 8 units per second.
		/// The particles are then written back.
		/// </summary>
		public void AdjustParticles ()
		{
			ParticleSystem.Particle[] targetParticles = new ParticleSystem.Particle[mParticleSystem.particleCount];
			mParticleSystem.GetParticles (targetParticles);
			Transform parentTransform = UIMgr.Instance.transform;
			//根据目标粒子数组的个数进行循环
			for (int i = 0; i < targetParticles.Length; ++i) {

				int particleKey = (int)targetParticles [i].randomSeed;
				if (mMovingParticles.ContainsKey (particleKey)) {
					Vector3 destination = mTargetPos - targetParticles [i].position;
					targetParticles [i].velocity = destination / targetParticles [i].remainingLifetime;
					mMovingParticles [particleKey] = targetParticles [i];
				} else if (targetParticles [i].remainingLifetime <= fMoveTime) {
					Vector3 destination = mTargetPos - targetParticles [i].position;
					targetParticles [i].velocity = destination / targetParticles [i].remainingLifetime;
					mMovingParticles.Add (particleKey, targetParticles [i]);
				}
			}
			mParticleSystem.SetParticles (targetParticles, targetParticles.Length);
		}

		/// <summary>
		/// Despawns each registered control's parent transform through the FX spawn pool.
		/// </summary>
		public static void StopAllParticleControl ()
		{
            foreach (var particleControl in particleControls)
            {
                VO<FXSpawnPool>.It.DespawnFX(particleControl.transform.parent);
            }
		}
	}
}
