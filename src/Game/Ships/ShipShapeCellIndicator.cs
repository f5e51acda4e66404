/*
 * Stores the chessboard cell this object marks and snapshots its local position, rotation and
 * scale in Init so that ResetLocalSpatialInfo can later restore them.
 */
using Telnenex.SailCraft.Game.Logic;
using UnityEngine;
namespace Telnenex.SailCraft.Game.Ships
{
	public class ShipShapeCellIndicator : MonoBehaviour
	{
		ChessboardCell mIndicatedCell;
		Vector3 mInitLocalPosition;
		Vector3 mInitLocalEulerAngles;
		Vector3 mInitLocalScale;

		/// <summary>
		/// Call this before ResetLocalSpatialInfo, because until then the snapshots are zero
		/// vectors and a reset would shrink the object to zero scale.
		/// </summary>
		public void Init (ChessboardCell indicatedCell)
		{
			mIndicatedCell = indicatedCell;
			mInitLocalPosition = transform.localPosition;
			mInitLocalEulerAngles = transform.localEulerAngles;
			mInitLocalScale = transform.localScale;
		}

		public void ResetLocalSpatialInfo ()
		{
			transform.localPosition = mInitLocalPosition;
			transform.localEulerAngles = mInitLocalEulerAngles;
			transform.localScale = mInitLocalScale;
		}

		void Start ()
		{
			
		}
	
		void Update ()
		{
		}
	}
}
