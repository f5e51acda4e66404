/*
 * Computes camera positions that frame a set of world points, and intersects camera rays with
 * planes. The GetAdjustCameraPositionAccurate overloads move the points into the camera's frame,
 * or a given rotation's frame, and find the points with extreme x and y. They then solve,
 * separately in the x-z and y-z planes, for the spot where the edges of the view pass through
 * those points, keeping the orientation fixed. GetAdjustCameraPosition is a coarser bounding-box
 * fit, and AdaptiveAdjustCameraPosition writes the accurate result to the camera. GetPlaneCorners
 * casts the four viewport corner rays through GetRayPlaneIntersection.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Utils
{
	using Camera = UnityEngine.Camera;
	public class CameraTools
	{
		/// <summary>
		/// 计算精确包含所有点的摄像机位置
		/// </summary>
		/// <param name="camera">Camera.</param>
		/// <param name="viewPort">View port.</param>
		/// <param name="worldPositions">World positions.</param>
		public static Vector3 GetAdjustCameraPositionAccurate (Camera camera, Rect viewPort, params Vector3[] worldPositions)
		{
			// No camera or no points returns Vector3.zero rather than the camera's current
			// position.
			if (camera == null || worldPositions.Length == 0) {
				return Vector3.zero;
			}

			// Points in camera-local space, where +z is forward; the four indices record which
			// points hold the smallest and largest local x and y.
			Vector3[] localPoints = new Vector3[worldPositions.Length];
			int xmin = -1;
			int xmax = -1;
			int ymin = -1;
			int ymax = -1;

			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minY = float.MaxValue;
			float maxY = float.MinValue;

			for (int i = 0; i < worldPositions.Length; i++) {
				localPoints[i] = camera.transform.InverseTransformPoint (worldPositions [i]);

				if (localPoints [i].x < minX) {
					minX = localPoints [i].x;
					xmin = i;
				}

				if (localPoints [i].x > maxX) {
					maxX = localPoints [i].x;
					xmax = i;
				}
				if (localPoints [i].y < minY) {
					minY = localPoints [i].y;
					ymin = i;
				}

				if (localPoints [i].y > maxY) {
					maxY = localPoints [i].y;
					ymax = i;
				}
			}

			float vFovHalf = 0.5f * Mathf.Deg2Rad * camera.fieldOfView;
			// Holds the full horizontal angle in radians, built from the vertical one and the
			// screen aspect: 60° vertical at 16:9 gives tan 30° ≈ 0.577, times 1.778 ≈ 1.026, atan
			// ≈ 45.7°, doubled ≈ 91.5°.
			float hFovHalf = Mathf.Atan (NGUITools.screenSize.x * Mathf.Tan (vFovHalf) / NGUITools.screenSize.y) * 2f;

			// Degrees, so it can be compared with Vector3.Angle below.
			float hFov = Mathf.Rad2Deg * hFovHalf;

			/// 计算一个相机高度能将xmax/xmin置于视野的左右边界位置，以此来防止xmax/xmin被小于0的z值影响
			Vector3 dir = (localPoints [xmin] - localPoints [xmax]);
			// Dropping y keeps this test in the horizontal x-z plane.
			dir.y = 0f;
			float minZ = 0f;
			float minZ_X = 0f;
			// When the two extreme-x points lie nearly one behind the other, their joining
			// direction within half the horizontal angle of forward, the nearer point (smaller z)
			// supplies x and z directly.
			if (Vector3.Angle (dir, Vector3.forward) < (hFov * 0.5f)) {
				int zmin = localPoints [xmin].z > localPoints [xmax].z ? xmax : xmin;
				minZ_X = localPoints [zmin].x;
				minZ = localPoints [zmin].z;
			} else {
				float tanHFov = Mathf.Tan (hFovHalf * 0.5f);
				// Each edge ray's angle from the local x axis; viewPort moves the edges so the
				// points fit that part of the screen rather than the whole view.
				float degreeRight = Mathf.PI * 0.5f + Mathf.Atan ((1f - 2f * viewPort.x) * tanHFov);
				float degreeLeft = Mathf.PI * 0.5f - Mathf.Atan ((2 * (viewPort.x + viewPort.width) - 1f) * tanHFov);
				var tanRight = Mathf.Tan (degreeRight);
				var tanLeft = Mathf.Tan (degreeLeft);
				// Intersects the line of slope tanRight through the xmin point with the line of
				// slope tanLeft through the xmax point. Example: full viewport, 90° horizontal
				// view, points (-2,0,10) and (2,0,10): tanRight = -1, tanLeft = 1, x = (2 - 2 + 0)
				// / 2 = 0, z = 10 - 2 = 8, so the camera moves 8 forward and sits 2 in front of
				// the points.
				minZ_X = (localPoints [xmax].x * tanLeft - localPoints [xmin].x * tanRight + localPoints [xmin].z - localPoints [xmax].z) / (tanLeft - tanRight);
				minZ = minZ_X * tanRight + localPoints [xmin].z - localPoints [xmin].x * tanRight;
			}

			/// 计算一个相机高度能将ymax/ymin置于视野的上下边界位置，以此来防止ymax/ymin被小于0的z值影响
			Vector3 dir2 = (localPoints [ymin] - localPoints [ymax]);
			// The same fit in the vertical y-z plane, using the camera's vertical field of view.
			dir2.x = 0f;
			float minZ_Y = 0f;
			float minZ_Y_Y = 0f;
			// This threshold is half the camera's vertical field of view.
			if (Vector3.Angle (dir2, Vector3.forward) < (camera.fieldOfView * 0.5f)) {
				var zmin_Y = localPoints [ymin].z > localPoints [ymax].z ? ymax : ymin;
				minZ_Y = localPoints [zmin_Y].y;
				minZ_Y_Y = localPoints [zmin_Y].z;
			} else {
				var tanVHalf = Mathf.Tan (vFovHalf);
				var degreeTop = Mathf.PI * 0.5 - Mathf.Atan ((2f * (viewPort.y + viewPort.height) - 1f) * tanVHalf);
				var degreeBottom = Mathf.PI * 0.5 + Mathf.Atan ((1f - 2f * viewPort.y) * tanVHalf);
				var tanTop = Mathf.Tan ((float)degreeTop);
				var tanBottom = Mathf.Tan ((float)degreeBottom);
				minZ_Y = (localPoints [ymax].y * tanTop - localPoints [ymin].y * tanBottom + localPoints [ymin].z - localPoints [ymax].z) / (tanTop - tanBottom);
				minZ_Y_Y = minZ_Y * tanBottom + localPoints [ymin].z - localPoints [ymin].y * tanBottom;
			}

			// x and y come from their separate fits; the smaller z, the position further back, is
			// kept so that both extents fit.
			var localPos = new Vector3 (minZ_X, minZ_Y, Mathf.Min (minZ, minZ_Y_Y));

			// Back to world space; the camera's rotation is not changed.
			return camera.transform.TransformPoint (localPos);
		}

		/// <summary>
		/// The same fit without a Camera: points are rotated about the world origin into rotation's
		/// frame with no translation, and the result is a rotated vector from the origin.
		/// </summary>
		public static Vector3 GetAdjustCameraPositionAccurate (Quaternion rotation, float horizontalFieldOfView, float aspectRatio, Rect viewPort, params Vector3[] worldPositions)
		{
			float angle;
			Vector3 axis;
			rotation.ToAngleAxis (out angle, out axis);
			// Negating the axis gives the inverse rotation, which turns world vectors into
			// rotation's local frame.
			axis *= -1;
			Quaternion q = Quaternion.AngleAxis (angle, axis);

			Vector3[] localPoints = new Vector3[worldPositions.Length];
			int xmin = -1;
			int xmax = -1;
			int ymin = -1;
			int ymax = -1;

			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minY = float.MaxValue;
			float maxY = float.MinValue;

			for (int i = 0; i < worldPositions.Length; i++) {
				localPoints[i] = q * worldPositions [i];

				if (localPoints [i].x < minX) {
					minX = localPoints [i].x;
					xmin = i;
				}

				if (localPoints [i].x > maxX) {
					maxX = localPoints [i].x;
					xmax = i;
				}
				if (localPoints [i].y < minY) {
					minY = localPoints [i].y;
					ymin = i;
				}

				if (localPoints [i].y > maxY) {
					maxY = localPoints [i].y;
					ymax = i;
				}
			}
			
			float hFovHalf = 0.5f * Mathf.Deg2Rad * horizontalFieldOfView;
			// The x fit below uses this angle, derived from horizontalFieldOfView through
			// aspectRatio, while the y fit uses horizontalFieldOfView itself.
			float fFovHalf = Mathf.Atan (Mathf.Tan (hFovHalf) * aspectRatio) * 2f;

			float hFov = Mathf.Rad2Deg * fFovHalf;

			/// 计算一个相机高度能将xmax/xmin置于视野的左右边界位置，以此来防止xmax/xmin被小于0的z值影响
			Vector3 dir = (localPoints [xmin] - localPoints [xmax]);
			dir.y = 0f;
			float minZ = 0f;
			float minZ_X = 0f;
			if (Vector3.Angle (dir, Vector3.forward) < (hFov * 0.5f)) {
				int zmin = localPoints [xmin].z > localPoints [xmax].z ? xmax : xmin;
				minZ_X = localPoints [zmin].x;
				minZ = localPoints [zmin].z;
			} else {
				float tanHFov = Mathf.Tan (fFovHalf * 0.5f);
				float degreeRight = Mathf.PI * 0.5f + Mathf.Atan ((1f - 2f * viewPort.x) * tanHFov);
				float degreeLeft = Mathf.PI * 0.5f - Mathf.Atan ((2 * (viewPort.x + viewPort.width) - 1f) * tanHFov);
				var tanRight = Mathf.Tan (degreeRight);
				var tanLeft = Mathf.Tan (degreeLeft);
				minZ_X = (localPoints [xmax].x * tanLeft - localPoints [xmin].x * tanRight + localPoints [xmin].z - localPoints [xmax].z) / (tanLeft - tanRight);
				minZ = minZ_X * tanRight + localPoints [xmin].z - localPoints [xmin].x * tanRight;
			}

			/// 计算一个相机高度能将ymax/ymin置于视野的上下边界位置，以此来防止ymax/ymin被小于0的z值影响
			Vector3 dir2 = (localPoints [ymin] - localPoints [ymax]);
			dir2.x = 0f;
			float minZ_Y = 0f;
			float minZ_Y_Y = 0f;
			// The y threshold here is half of horizontalFieldOfView.
			if (Vector3.Angle (dir2, Vector3.forward) < (horizontalFieldOfView * 0.5f)) {
				var zmin_Y = localPoints [ymin].z > localPoints [ymax].z ? ymax : ymin;
				minZ_Y = localPoints [zmin_Y].y;
				minZ_Y_Y = localPoints [zmin_Y].z;
			} else {
				var tanVHalf = Mathf.Tan (hFovHalf);
				var degreeTop = Mathf.PI * 0.5 - Mathf.Atan ((2f * (viewPort.y + viewPort.height) - 1f) * tanVHalf);
				var degreeBottom = Mathf.PI * 0.5 + Mathf.Atan ((1f - 2f * viewPort.y) * tanVHalf);
				var tanTop = Mathf.Tan ((float)degreeTop);
				var tanBottom = Mathf.Tan ((float)degreeBottom);
				minZ_Y = (localPoints [ymax].y * tanTop - localPoints [ymin].y * tanBottom + localPoints [ymin].z - localPoints [ymax].z) / (tanTop - tanBottom);
				minZ_Y_Y = minZ_Y * tanBottom + localPoints [ymin].z - localPoints [ymin].y * tanBottom;
			}

			var localPos = new Vector3 (minZ_X, minZ_Y, Mathf.Min (minZ, minZ_Y_Y));
			// Rotated back to world orientation; no translation is added, so the result is
			// relative to the world origin.
			return rotation * localPos;
		}

		/// <summary>
		/// 计算精确包含所有点的摄像机位置(并且会直接设置摄像机位置)
		/// </summary>
		/// <param name="camera">Camera.</param>
		/// <param name="viewPort">View port.</param>
		/// <param name="worldPoints">World points.</param>
		public static void AdaptiveAdjustCameraPosition(Camera camera, Rect viewPort, params Vector3 [] worldPoints)
		{
			if (camera == null) {
				return;
			}

			// With no points, GetAdjustCameraPositionAccurate returns Vector3.zero and the camera
			// is moved there.
			camera.transform.position = GetAdjustCameraPositionAccurate (camera, viewPort, worldPoints);
		}

		/// <summary>
		/// 计算包含所有点的摄像机位置
		/// </summary>
		/// <param name="camera">Camera.</param>
		/// <param name="worldPoints">World points.</param>
		public static Vector3 GetAdjustCameraPosition(Camera camera, params Vector3 [] worldPoints)
		{
			if (camera == null) {
				return Vector3.zero;
			}
				
			// Accumulates the bounding box of the points in camera-local space.
			var minWorld = new Vector3 (float.MaxValue, float.MaxValue, float.MaxValue);
			var maxWorld = new Vector3 (float.MinValue, float.MinValue, float.MinValue);

			Transform transform = camera.transform;
			for (int i = 0; i < worldPoints.Length; i++) {
				Vector3 local = transform.InverseTransformPoint (worldPoints [i]);
				minWorld = Vector3.Min (local, minWorld);
				maxWorld = Vector3.Max (local, maxWorld);
			}

			// Centred on x and y, at the depth of the nearest point.
			var center = new Vector3 ((minWorld.x + maxWorld.x) / 2, (minWorld.y + maxWorld.y) / 2, minWorld.z);
			var xlen = Mathf.Abs (maxWorld.x - minWorld.x);
			var ylen = Mathf.Abs (maxWorld.y - minWorld.y);

			// The larger of the two spans is used for both axes.
			float halfWidth = Mathf.Max (xlen, ylen);
			// Distance to back off so that span fills the view: a span of 4 at a 60° field of view
			// gives 4 / (2 * tan 30°) ≈ 3.46.
			float polarZlen = halfWidth / (2f * Mathf.Tan ((float)(camera.fieldOfView * Mathf.Deg2Rad / 2)));
			center.z -= polarZlen;

			return transform.TransformPoint (center);
		}

		/// <summary>
		/// 判断一个点是否在平面上
		/// </summary>
		/// <returns><c>true</c>点在平面上, <c>false</c>点不在平面上</returns>
		/// <param name="point">平面上的点.</param>
		/// <param name="plane">平面.</param>
		public static bool PointIsInPlane (Vector3 point, Vector4 plane)
		{
			// The plane is scaled first so that its normal (x, y, z) has unit length.
			// The test band is [-Epsilon, Epsilon).
			plane /= new Vector3 (plane.x, plane.y, plane.z).magnitude;
			// Signed distance from the plane once the normal has unit length.
			float value = plane.x * point.x + plane.y * point.y + plane.z * point.z + plane.w;
			// float.Epsilon is the smallest positive float, so only a distance of zero or
			// -float.Epsilon passes.
			if (value >= -float.Epsilon &&
			   value < float.Epsilon) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 计算摄像机平截头体与平面相交的点(平面的法线与摄像机方向平行)
		/// </summary>
		/// <returns>The plane corners.</returns>
		/// <param name="normal">Normal.</param>
		/// <param name="planePoint">Plane point.</param>
		/// <param name="camera">Camera.</param>
		public static bool GetPlaneCorners (Vector3 normal, Vector3 planePoint, Camera camera, out Vector3[] corners)
		{
			Plane plane = new Plane (normal, planePoint);
			return GetPlaneCorners (ref plane, camera, out corners);
		}

		/// <summary>
		/// 计算摄像机平截头体与平面相交的点(平面的法线与摄像机方向平行)
		/// </summary>
		/// <returns>The plane corners.</returns>
		/// <param name="plane">Plane.</param>
		/// <param name="camera">Camera.</param>
		public static bool GetPlaneCorners (ref Plane plane, Camera camera, out Vector3 [] corners)
		{
			// Rays from the camera through the four viewport corners.
			Ray lowerLeft = camera.ViewportPointToRay (new Vector3 (0, 0, 1));
			Ray lowerRight = camera.ViewportPointToRay (new Vector3 (1, 0, 1));
			Ray upLeft = camera.ViewportPointToRay (new Vector3 (0, 1, 1));
			Ray upRight = camera.ViewportPointToRay (new Vector3 (1, 1, 1));
			// Order is lower-left, lower-right, upper-right, upper-left; at the first miss false
			// is returned and entries not yet set stay Vector3.zero.
			corners = new Vector3 [4];
			if (!GetRayPlaneIntersection (ref plane, lowerLeft, out corners [0])) {
				return false;
			}
			if (!GetRayPlaneIntersection (ref plane, lowerRight, out corners [1])) {
				return false;
			}
			if (!GetRayPlaneIntersection (ref plane, upRight, out corners [2])) {
				return false;
			}
			if (!GetRayPlaneIntersection (ref plane, upLeft, out corners [3])) {
				return false;
			}
			return true;
		}

		public static bool GetRayPlaneIntersection (ref Plane plane, Ray ray, out Vector3 intersection)
		{
			float dist = 0f;
			if (!plane.Raycast (ray, out dist)) {
				intersection = Vector3.zero;
				return false;
			}

			// Only hits at a non-negative distance along the ray are accepted; otherwise the
			// result is Vector3.zero and false.
			if (dist >= 0f) {
				// The direction is normalized so dist is applied as a length along the ray.
				intersection = ray.origin + dist * ray.direction.normalized;
				return true;
			}

			intersection = Vector3.zero;
			return false;
		}

		/// <summary>
		/// 计算射线与平面的交点
		/// </summary>
		/// <returns>当射线在平面后面返回<c>false</c>.</returns>
		/// <param name="normal">法线.</param>
		/// <param name="planePoint">平面上任一点.</param>
		/// <param name="ray">射线.</param>
		/// <param name="intersection">交点.</param>
		public static bool GetRayPlaneIntersection (Vector3 normal, Vector3 planePoint, Ray ray, out Vector3 intersection)
		{
			Plane plane = new Plane (normal, planePoint);

			return GetRayPlaneIntersection (ref plane, ray, out intersection);
		}
	}
}
