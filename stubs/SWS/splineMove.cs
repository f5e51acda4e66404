// Stand-in for Simple Waypoint System: the spline mover (no path is set up here, so it holds nothing to move)
using UnityEngine;

namespace SWS
{
    public class splineMove : MonoBehaviour
    {
        public void StartMove()
        {
        }

        public void ResetToStart()
        {
        }
    }
}
