using UnityEngine;

namespace Telnenex.SailCraft.Utils
{
    public static class Math3d
    {
        /// <summary>
        /// The point of the line (through linePoint, along lineVec) closest to point. lineVec need
        /// not be normalized; a zero lineVec gives linePoint.
        /// </summary>
        public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
        {
            float lengthSquared = lineVec.x * lineVec.x + lineVec.y * lineVec.y + lineVec.z * lineVec.z;
            if (lengthSquared <= 0f)
            {
                return linePoint;
            }

            Vector3 linePointToPoint = point - linePoint;
            float t = (linePointToPoint.x * lineVec.x + linePointToPoint.y * lineVec.y + linePointToPoint.z * lineVec.z) / lengthSquared;
            return linePoint + lineVec * t;
        }
    }
}
