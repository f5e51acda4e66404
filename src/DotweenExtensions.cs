/*
 * Extension methods that build DOTween tweeners driving a value from 0 to 1. One moves a transform
 * along a gravity parabola to a target; the other animates a UIProgressBar value. For the
 * parabola, the peak height and duration come from the endpoint heights and gravity, and the tween
 * callback recomputes position and orientation from that normalized value on each step.
 */
using DG.Tweening;
using UnityEngine;

public static class DotweenExtensions
{
	public enum ForwardAxis { X, Y, Z }

	/// <summary>
	/// The returned tween lasts upTime + downTime. Example: start y 0, target y 0, maxHeight 5,
	/// gravity 10 gives peak 5, rise sqrt(2*5/10) = 1 and fall 1, so 2 seconds in all. gravity must
	/// be positive for the square roots to be defined.
	/// </summary>
	public static Tweener DoGravityParabola (this Transform transform, Vector3 targetPosition, float maxHeight, float gravity, out float upTime, out float downTime, bool followDirection = false, ForwardAxis forwardAxis = ForwardAxis.Z)
	{
		maxHeight = Mathf.Abs (maxHeight);

		// The peak sits maxHeight above the higher endpoint, so both the rise and the fall
		// distances are non-negative.
		float curMax = Mathf.Max (targetPosition.y, transform.position.y) + maxHeight;
		float riseTime = Mathf.Sqrt (2 * (curMax - transform.position.y) / gravity);
		float fallTime = Mathf.Sqrt (2 * (curMax - targetPosition.y) / gravity);
		float totalTime = riseTime + fallTime;

		upTime = riseTime;
		downTime = fallTime;

		Vector3 originalPos = transform.position;
		Vector3 diff = targetPosition - originalPos;
		Vector3 currentPos = new Vector3 ();
		Vector3 forward = Vector3.forward;
		switch (forwardAxis) {
		case ForwardAxis.X:
			forward = Vector3.right;
			break;
		case ForwardAxis.Y:
			forward = Vector3.up;
			break;
		case ForwardAxis.Z:
			forward = Vector3.forward;
			break;
		default:
			break;
		}

		Vector3 lastPos = transform.position;

		return DOTween.To (
			delegate(float value) {
				// At the final value the transform snaps exactly onto the target, so float error
				// cannot leave it short.
				if (value == 1.0f) {
					transform.position = targetPosition;
					return;
				}
				// x and z move linearly with value, while y is computed from elapsed time under
				// gravity.
				currentPos.x = originalPos.x + diff.x * value;
				currentPos.z = originalPos.z + diff.z * value;
				currentPos.y = originalPos.y;

				float currentTime = totalTime * value;
				// Before the peak, height is measured back from the peak by the rise time still
				// remaining; after it, forward by the time since the peak. Both cases use y = peak
				// - g*t*t/2.
				if (currentTime < riseTime) {
					float i = riseTime - currentTime;
					currentPos.y = curMax - 0.5f * gravity * i * i;
				} else if (currentTime == riseTime) {
					currentPos.y = curMax;
				} else {
					float i = currentTime - riseTime;
					currentPos.y = curMax - 0.5f * gravity * i * i;
				}
				// Orientation follows this step's displacement: the chosen forward axis is rotated
				// onto the motion direction, and the displacement is also used as the up hint.
				Vector3 diffYii = currentPos - lastPos;
				Quaternion rotation = Quaternion.FromToRotation (forward, diffYii);
				Vector3 direction = rotation * Vector3.forward;
				transform.rotation = Quaternion.LookRotation (direction, diffYii);
				transform.position = currentPos; 
				lastPos = currentPos; 
			}, 0, 1, totalTime);
	}

	/// <summary>
	/// Tweens progressBar.value from its current value to targetValue over duration seconds, which
	/// defaults to 0.2.
	/// </summary>
	public static Tweener DoProgress (this UIProgressBar progressBar, float targetValue, float duration = 0.2f)
	{
		return DOTween.To (
			delegate(float value) {
				progressBar.value = value;
			}, progressBar.value, targetValue, duration);
	}
}
