/*
 * Abstract base for the states run by GameStateMachine: each state implements Enter, per-frame
 * Update and Exit plus one handler per touch gesture, and may raise OnSubStateSwitched.
 */
using UnityEngine;
namespace Telnenex.SailCraft.Game.GameState
{
	public abstract class GameState
	{
		public delegate void OnSubStateSwitchedDelegate(SubState subState);

		public enum SubState
		{
			/// <summary>
			/// Being zero, eNone is the default value of any SubState field.
			/// </summary>
			eNone = 0,
			eInit,
			eUpdate,
		};

		public OnSubStateSwitchedDelegate OnSubStateSwitched = null;

		//手势输入的时候的处理
		public abstract void OnTap (TapGesture gesture);
		public abstract void OnDrag(DragGesture gesture);
		public abstract void OnPinch(PinchGesture gesture);
		public abstract void OnTwist(TwistGesture gesture);
		public abstract void OnFingerDown(FingerDownEvent e);
		public abstract void OnFingerUp(FingerUpEvent e);
		public abstract void OnLongPress(LongPressGesture gesture);
 		public abstract void OnDoubleTap(TapGesture gesture);
		public abstract void Enter();	
		public abstract void Update();
		public abstract void Exit();
	}
}
