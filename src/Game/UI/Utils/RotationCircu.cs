/*
 * Moves the object around a circle of `radius` centred on `center`'s local position, advancing an
 * angle in degrees by anglePerSecond each frame and turning the object so its z rotation follows
 * the path. The angle is zeroed on every enable, offset by beginAngle when placed, and once it
 * passes rotateAngle it either restarts (loop) or disables the component and invokes onFinished.
 * Reset returns the object to its start pose and is also offered in the inspector context menu.
 */
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.Utils
{
	public class RotationCircu : MonoBehaviour {

		[SerializeField]
		private Transform center;

		[SerializeField]
		private float radius;

		[SerializeField]
		private float anglePerSecond;

		[SerializeField]
		private float rotateAngle = 5f;

		[SerializeField]
		private bool loop;

		[SerializeField]
		private float beginAngle;

		[SerializeField]
		private float extraTextureAngle;

		public float ExtraTextureAngle{
			get{ 
				return extraTextureAngle;
			}
			set{ 
				extraTextureAngle = value;
			}
		}
		public float BeginAngle{
			get{ 
				return beginAngle;
			}
			set{ 
				beginAngle = value;
			}
		}

		public float RotateAngle{
			get{ 
				return rotateAngle;
			}
			set{ 
				rotateAngle = value;
			}
		}

		public bool Loop{ 
			get{ 
				return loop;
			} 
			set{ 
				loop = value;
			} 
		}

		public float AnglePerSecond{ 
			get{ 
				return anglePerSecond;
			} 
			set{ 
				anglePerSecond = value; 
			} 
		}

		public float Radius{ 
			get{ 
				return radius;
			} 
			set{ 
				radius = value; 
			} 
		}

		private float mCurrentAngle;

		private Transform mSelf;

		public Action onFinished;

		void Awake(){ 
			mSelf = transform;
		}

		void OnEnable(){ 
			// Runs before Start, so the first placement in Start and every re-enable after a
			// finished run begin from angle zero.
			mCurrentAngle = 0;
		}

		// Use this for initialization
		void Start () { 
			SetCurrentAngle ();
		}
		
		// Update is called once per frame
		void Update () { 
			mCurrentAngle += Time.deltaTime * anglePerSecond; 
			if (mCurrentAngle > rotateAngle) {
				if (loop) { 
					Reset ();
				} else {
					// Disabling stops further Update calls; the SetCurrentAngle below still places
					// the object once at the angle that passed rotateAngle.
					enabled = false;
					if(onFinished != null){
						onFinished.Invoke ();
					}
				}
			}
			SetCurrentAngle (); 
		}

		private void SetCurrentAngle(){ 
			// x uses sine and y uses cosine, so angle 0 is straight up (+y) and growing angles go
			// clockwise; e.g. radius 100 at 90 degrees gives (100, 0), at 180 gives (0, -100).
			var xSin = Mathf.Sin ((mCurrentAngle + beginAngle) / 180f * Mathf.PI);
			var newX = radius * xSin; 
			xSin = Mathf.Cos ((mCurrentAngle + beginAngle) / 180f * Mathf.PI);
			var newY = radius * xSin; 
			mSelf.localPosition = center.localPosition + new Vector3 (newX, newY);
			// The negated z angle turns the sprite clockwise with its movement; extraTextureAngle
			// only corrects the sprite's own facing and does not change the position.
			mSelf.localRotation = Quaternion.Euler(0f, 0f, -(mCurrentAngle + beginAngle + extraTextureAngle));
		}

		[ContextMenu("Reset")]
		public void Reset(){
			mCurrentAngle = 0; 
			// The context menu can call Reset in the editor before Awake has cached the transform,
			// so it is fetched here if still null.
			if (mSelf == null) {
				mSelf = transform;
			}
			SetCurrentAngle ();
		}
	}
}
