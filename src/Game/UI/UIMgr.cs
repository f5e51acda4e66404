/*
 * Runs a stack-based navigation of NGUI screens. Screens are loaded by name from Resources into a
 * cache, then pushed, popped or replaced on a name stack, and each switch waits for the current
 * node's exit-animation callback before it changes the stack and opens the next node. Opening and
 * closing move a node through its UICycle states and notify the tuition manager, the notification
 * center, the dialog manager and the static listeners. A separate stack of blur entries shows a
 * blurred UI snapshot one depth below the foreground panel. The first blur zeroes the main
 * camera's culling mask and disables sea surfaces, and the last dismissal restores both. Per-layer
 * depth numbering, a counted touch-blocking mask and a check for active top-layer dialogs share
 * the same singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// UI导航管理器
/// 实现流程：初始化；加载资源；初始化UI元素；动画显示；动画关闭
/// @_@':UIMgr
/// </summary>
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI.Dialog;
namespace Telnenex.SailCraft.Game.UI
{
	using Camera = UnityEngine.Camera;
	/// <summary>
	/// Start and the blur methods dereference root, eventMask and the four blur texture and panel
	/// fields directly, so these must be assigned before Start runs.
	/// </summary>
	public class UIMgr : MonoBehaviour
	{
		/// <summary>
		/// LoadUISync appends the UI name to this prefix, so a request for "Shop" loads the
		/// Resources path "UIPrefabs/menu/Shop".
		/// </summary>
		public const string UI_MENU_PATH = "UIPrefabs/menu/";
		/// <summary>
		/// Prefix for auxiliary prefabs; Start loads the click-blocking board from here.
		/// </summary>
		public const string UI_OTHER_PATH = "UIPrefabs/other/";

		#region OnOpenNode Callback
		/// <summary>
		/// Shared signature of the three static lifecycle events; the argument is the name the node
		/// was cached and stacked under.
		/// </summary>
		public delegate void VoidDelegate(string uiName);
		/// <summary>
		/// 当任意UINode打开时回调
		/// </summary>
		public static VoidDelegate onOpenNode;
		/// <summary>
		/// 当任意UINode进场动画结束时回调
		/// 回调时点击事件依然存在（如果在一个按钮事件中调用OpenUI，那么本次打开会被这个按钮再次关闭）
		/// </summary>
		public static VoidDelegate onEnterAnimationFinished;
		/// <summary>
		/// 当任意UINode退场动画结束时回调
		/// </summary>
		public static VoidDelegate onExitAnimationFinished;
		#endregion

		#region Blur
		/// <summary>
		/// 模糊界面时的回调（第一个模糊界面）
		/// </summary>
		public static System.Action onBlur;
		/// <summary>
		/// 取消模糊界面时的回调（被最后一个取消模糊）
		/// </summary>
		public static System.Action onDismissBlur;
		#endregion

		#region 单例
		/// <summary>
		/// Only the first Awake sets this; any later UIMgr removes its own component.
		/// </summary>
		private static UIMgr mInstance;
		public static UIMgr Instance { get { return mInstance; } }
		#endregion

		/// <summary>
		/// Returns the live cache dictionary itself rather than a copy, so changes made by callers
		/// affect lookups in GetUI, Push and the other navigation methods.
		/// </summary>
		public Dictionary<string, UINode> LoadedUINode 
		{
			get {
				return mUINodeDict;
			} 
		}

		/// <summary>
		/// UI资源根目录transform
		/// </summary>
		public Transform root;
		/// <summary>
		/// 事件遮罩物体
		/// </summary>
		public GameObject eventMask;
		/// <summary>
		/// 场景模糊用的遮罩TextureUI（作用于SeaSurface）
		/// </summary>
		public UITexture sceneBlurTexture;
		/// <summary>
		/// 场景模糊用的遮罩TextureUI的Panel（作用于SeaSurface）
		/// </summary>
		public UIPanel sceneBlurPanel;
		/// <summary>
		/// 模糊用的背景遮罩，位于cameraUI层（作用于UI）
		/// </summary>
		public UITexture blurBackgroundTexture;
		/// <summary>
		/// 背景遮罩TextureUI的Panel
		/// </summary>
		public UIPanel blurBackgroundPanel;

		/// <summary>
		/// root transform下的第一个相机，这是一个2D相机在3D场景之上
		/// </summary>
		private Camera mMainUICamera;
		/// <summary>
		/// root transform下的第一个相机，这是一个2D相机在所有UI之上
		/// </summary>
		private Camera mToppestUICamera;
		/// <summary>
		/// 新手引导相机
		/// </summary>
		private Camera mGuideUICamera;
		/// <summary>
		/// UI RootNode
		/// </summary>
		private UIRoot mUIRoot;
		/// <summary>
		/// UI RootNode panel component
		/// </summary>
		private UIPanel mRootPanel;
		/// <summary>
		/// 记录已经打开过的UI，支持快速加载UI
		/// </summary>
		private Dictionary<string, UINode> mUINodeDict = new Dictionary<string, UINode>();
		/// <summary>
		/// UI导航栈，记录已经打开过的UI。
		/// ui导航使用，遵循栈的逻辑：初始化、装载隔绝UI、Push、Pop UI。总是栈顶元素被导航（置为active）
		/// </summary>
		private Stack<string> mUINodeStack = new Stack<string>();
		/// <summary>
		/// 记录每一层(layer)存在多少已经打开的UI。包含除ui根节点外每个gameobject中的Panel组件的个数（UIPanel或者UIDraggebelPanel）
		/// </summary>
		private Dictionary<int, List<GameObject>> mLayerDict = new Dictionary<int, List<GameObject>>();

		/// <summary>
		/// 模糊数据
		/// </summary>
		private class BlurData
		{
			/// <summary>
			/// The UI that the blurred background sits directly beneath; Blur, BringBlurToTop and
			/// IsBlurBackground use it to identify entries.
			/// </summary>
			public GameObject foregroundUI;
			/// <summary>
			/// Blurred snapshot shown while this entry is on top; DismissBlur destroys it when the
			/// entry is popped.
			/// </summary>
			public Texture textureOnCamera;
			/// <summary>
			/// The layer and depth the background panel had before this entry moved it; DismissBlur
			/// puts them back.
			/// </summary>
			public int originalLayer = 0;
			public int originalDepth = 0;
		}
		/// <summary>
		/// The top entry is the blur currently shown; IsBlur is true while this stack is non-empty.
		/// </summary>
		Stack<BlurData> mBlurStack = new Stack<BlurData>();

		/// <summary>
		/// 当进入战斗前，将相机层显示设置为none。为了防止模糊背景UI时，受系统设置autoexpose，bloomoptimized影响，背景亮度不正常。
		/// </summary>
		Dictionary<Camera, int> mBackupedMainCameraCullingMaskDict = new Dictionary<Camera, int>();
		/// <summary>
		/// 点击模糊物体时回调
		/// </summary>
		public Action onBlurClick;
		/// <summary>
		/// 当有海面模糊时，此时激活的海面，一定是使用3D场景的相机
		/// </summary>
		List<string> mActivedSeaSurfaceBeforeBlur = new List<string>();

		/// <summary>
		/// Lazily fetches UIRoot from this component's own GameObject and caches it.
		/// </summary>
		public UIRoot UIRoot
		{
			get 
			{ 
				if (mUIRoot == null)
				{
					mUIRoot = GetComponent <UIRoot>();
				}
				return mUIRoot;
			}
		}

		/// <summary>
		/// Lazily fetched from the UIRoot's GameObject; Repaint refreshes this panel.
		/// </summary>
		public UIPanel RootPanel
		{
			get 
			{ 
				if (mRootPanel == null)
				{
					mRootPanel = UIRoot.GetComponent <UIPanel>();
				}
				return mRootPanel;
			}
		}

		/// <summary>
		/// Looks up a child named "Camera" under root; when root or the child is missing it returns
		/// null and retries on the next call. BlurUI captures its snapshot from this camera.
		/// </summary>
		public Camera MainUICamera
		{
			get
			{
				if(mMainUICamera == null && root != null)
				{
					Transform tranCamera = root.Find("Camera");
					if(tranCamera != null)
					{
						mMainUICamera = tranCamera.GetComponent<Camera>();
					}
				}
				return mMainUICamera;
			}
		}

		/// <summary>
		/// Same lazy lookup as MainUICamera, using the child named "CameraToppest".
		/// </summary>
		public Camera ToppestUICamera
		{
			get
			{
				if(mToppestUICamera == null && root != null)
				{
					Transform tranCamera = root.Find("CameraToppest");
					if(tranCamera != null)
					{
						mToppestUICamera = tranCamera.GetComponent<Camera>();
					}
				}
				return mToppestUICamera;
			}
		}

        /// <summary>
        /// Unlike the other two cameras, this one is searched under this component's transform, not
        /// under root.
        /// </summary>
        public Camera GuideUICamera
        {
            get
            {
                if (mGuideUICamera == null)
                {
                    Transform tranCamera = transform.Find("CameraGuide");
                    if (tranCamera != null)
                    {
                        mGuideUICamera = tranCamera.GetComponent<Camera>();
                    }
                }
                return mGuideUICamera;
            }
        }

		/// <summary>
		/// Top of the navigation stack, or null when the stack is empty; Push compares the
		/// requested name with it.
		/// </summary>
		public string CurrentNode
		{
			get
			{
				string curNode = null;
				if(mUINodeStack.Count > 0)
				{
					curNode = mUINodeStack.Peek();
				}
				return curNode;
			}
		}

		#region unity

		void Awake()
		{
			if(mInstance == null)
			{
				mInstance = this;
				// Only the surviving instance is kept across scene loads.
				DontDestroyOnLoad(gameObject);
			}
			else
			{
				// Destroys only this component; the duplicate GameObject itself remains.
				Destroy(this);
			}
		}

		// Use this for initialization
		void Start () 
		{
			//先添加最顶层的点击阻挡view
			GameObject prefabBlackBoard = Resources.Load<GameObject> (UI_OTHER_PATH + "BlackBoard");
			// The board is parented under root and moved to the top UI layer, so it sits above
			// every other UI layer.
			GameObject goBlackBoard =  NGUITools.AddChild (root.gameObject, prefabBlackBoard);
			NGUITools.SetLayer (goBlackBoard, LayerUtils.LayerUIToppest);
			// Both blur textures start hidden; BlurScene and BlurUI activate them when needed.
			sceneBlurTexture.gameObject.SetActive(false);
			blurBackgroundTexture.gameObject.SetActive(false);
		}

		void OnDestory()
		{
			if(mInstance == this)
				mInstance = null;
		}
		#endregion

		/// <summary>
		/// 根据UI名称，返回UI节点
		/// </summary>
		/// <returns></returns>
		public UINode GetUI(string uiName)
		{
			// Null or empty names return null without touching Resources.
			if(String.IsNullOrEmpty(uiName))
			{
				return null;
			}
			// A cached entry can exist and still compare to null once its GameObject was
			// destroyed; in that case the UI is reloaded.
			if(mUINodeDict.ContainsKey(uiName) && mUINodeDict[uiName] != null)
			{
				return mUINodeDict[uiName];
			}
			//没有找到，则装载
			return LoadUISync(uiName);
		}

		/// <summary>
		/// 关闭当前展示的所有UI，清空栈
		/// </summary>
		public void PopAll()
		{
			// CloseUI only starts the exit animation, and the name is popped right away, so the
			// loop does not wait for any animation to finish.
			while(mUINodeStack.Count > 0)
			{
				//关闭当前UI节点
				if(mUINodeDict.ContainsKey(CurrentNode) && mUINodeDict[CurrentNode] != null)
				{
					CloseUI(CurrentNode);
				}
				mUINodeStack.Pop();
			}
		}

		/// <summary>
		/// 推进个新UI，同时关闭所有旧UI，并按名称异步装载，然后打开，并附加回调函数。
		/// </summary>
		/// <param name="uiName">UI名称</param>
		/// <param name="onPopCompleted" >关闭回调函数</param>
		/// <param name="param">初始化参数</param>
		public void PopAllAndOpen(string uiName, System.Action<UINode> onPopCompleted = null,params object[] param)
		{
			PopAll();
			// After PopAll, CurrentNode is null. Push then finds no additive node and nothing to
			// close, so both callbacks run at once and the new UI is pushed and opened
			// immediately.
			Push(uiName, onPopCompleted, false, param);
		}

        /// <summary>
        /// 推出当前ui,并打开栈顶部界面，执行关闭回调。
        /// </summary>
        public void PopCurrent(System.Action<UINode> onPopCompleted = null, params object[] param)
        {
            // Popping an empty stack does nothing, and the callback is not called.
            if (mUINodeStack.Count <= 0)
            {
                return;
            }
            // The stack changes only after the exit animation finishes. With [A,B], B closes, then
            // B is popped, A is reloaded if destroyed, opened if inactive, and passed to the
            // callback. With only [A], A closes but stays on the stack and the callback is never
            // called.
            CloseUI(CurrentNode, delegate()
			{
				//关闭栈顶
				if(mUINodeStack.Count > 1)
				{
					mUINodeStack.Pop();
					//重新打开当前UI
					if(!mUINodeDict.ContainsKey(CurrentNode) || mUINodeDict[CurrentNode] == null)
					{
						LoadUISync(CurrentNode);
					}
					if(mUINodeDict.ContainsKey(CurrentNode) && mUINodeDict[CurrentNode] != null && !mUINodeDict[CurrentNode].gameObject.activeSelf)
						OpenUI(CurrentNode, param);
					if(onPopCompleted != null)
						onPopCompleted(mUINodeDict[CurrentNode]);
				}
			}, param);
        }

		/// <summary>
		/// 关闭当前UI,然后推进个新UI，执行异步装载，然后打开，执行回调函数
		/// </summary>
		/// <returns>The replace.</returns>
		/// <param name="uiName">All.</param>
		/// <param name="onReplaceCompleted">On pop completed.</param>
		/// <param name="param">Parameter.</param>
		public void ReplaceCurrent(string uiName, System.Action<UINode> onReplaceCompleted = null,params object[] param)
		{
			//如果当前没有UI
			if(mUINodeStack.Count == 0)
			{
				// With an empty stack, replacing is the same as a non-additive push.
				Push(uiName, onReplaceCompleted, false, param);
				return;
			}
			//装载新的节点
			if(!mUINodeDict.ContainsKey(uiName) || mUINodeDict[uiName] == null)
			{
				// The replacement is loaded before the current node closes, so the swap can finish
				// inside the exit callback.
				LoadUISync(uiName);
			}
			// If no node exists for uiName, nothing changes. Otherwise the exit callback pops the
			// old name and pushes the new one, so the stack size stays the same: [A,B] replaced
			// with C becomes [A,C].
			if(mUINodeDict.ContainsKey(uiName) && mUINodeDict[uiName] != null)
			{
				//关闭当前UI
				CloseUI(CurrentNode, delegate()
				{
					//先退出当前UI
					mUINodeStack.Pop();
					//立即顶掉当前的栈
					mUINodeStack.Push(uiName);
					//打开新的UI
					OpenUI(uiName, param);
					if(onReplaceCompleted != null)
						onReplaceCompleted(mUINodeDict[uiName]);
				}, param);
			}
		}

		/// <summary>
		/// 推进个新UI，隐藏当前UI，根据指定名称异步装载，然后打开，执行回调函数
		/// </summary>
		/// <returns>The up.</returns>
		/// <param name="uiName">UI名称</param>
		/// <param name="onOpenCompleted">回调函数</param>
		/// <param name="param">初始化参数</param>
		/// <param name = "additive">是否可以返回</param>
		public void Push(string uiName, System.Action<UINode> onOpenCompleted = null,bool additive = false, params object[] param)
		{
			// Pushing the name already on top turns into a replace. The node plays its exit
			// animation, is deactivated, and OpenUI then re-runs OnInit with the new param. A null
			// uiName is dereferenced here.
			if(uiName.Equals(CurrentNode))
			{
				ReplaceCurrent(uiName, onOpenCompleted,param);
				LoggerSingleton<AppLogger>.Info("Currernt UINode equals {0}, just replace current node with new params", uiName);
				return;
			}
            //装载新的节点
            if (!mUINodeDict.ContainsKey(uiName) || mUINodeDict[uiName] == null)
            {
                LoadUISync(uiName);
            }

			//打开下一节点
			if(mUINodeDict.ContainsKey(uiName) && mUINodeDict[uiName] != null)
			{
				// Stored on the node so that a later PopStackAdditiveUINode knows to close and pop
				// it.
				mUINodeDict[uiName].IsAdditive = additive;
				//关闭addtive的UI
				if (additive == false)
				{
					// For a non-additive push, additive nodes on top close and pop first, then the
					// current top closes, then the new name is pushed and opened. [Main,
					// Tip(additive)] plus Push("Shop") gives [Main, Shop], with Main hidden but
					// kept for PopCurrent.
					PopAddtive(delegate() {
			            //关闭当前UI
			            CloseUI(CurrentNode, delegate () {
			                mUINodeStack.Push(uiName);
			                OpenUI(uiName, param);
			                if(onOpenCompleted != null)
			                    onOpenCompleted(mUINodeDict[uiName]);
			            }, param);
			        });
				}
				else
				{
					// For an additive push, the current top stays visible and nothing waits for
					// animations. OpenUI runs before the push here, so onOpenNode listeners still
					// see the previous top as CurrentNode.
					OpenUI(uiName, param);
	                mUINodeStack.Push(uiName);
					if(onOpenCompleted != null)
	                    onOpenCompleted(mUINodeDict[uiName]);
				}
			}
		}

        /// <summary>
        /// 加载UI
        /// </summary>
        /// <param name="uiName">UI名称</param>
        /// <param name="onLoadCompleted">加载完成的回调</param>
		[Obsolete ("Using LoadUISync instead.")]
		public void LoadUI(string uiName, System.Action<UINode> onLoadCompleted)
		{
			// Loading is synchronous, so the callback runs before this method returns.
			UINode uiNode = LoadUISync(uiName);
			if (onLoadCompleted != null)
				onLoadCompleted (uiNode);
		}

        /// <summary>
        /// 根据名称同步加载UI
        /// </summary>
        /// <param name="uiName">UI名称</param>
		public UINode LoadUISync(string uiName)
		{
			// A cache hit returns the existing instance, so each name has at most one live
			// instance.
			if (mUINodeDict.ContainsKey(uiName) && mUINodeDict[uiName] != null)
			{
				return mUINodeDict[uiName];
			}

			GameObject prefab;

			prefab = Resources.Load<GameObject>(UI_MENU_PATH + uiName);

			GameObject goInstantiate = GameObject.Instantiate(prefab) as GameObject;

			//传进来的UI，初始化状态都是“显示”。
			//修改UI初始状态，使得之后可以被callback
			if (goInstantiate.activeSelf)
			{
				// Deactivating the new instance makes OpenUI treat it as closed, so OnInit and the
				// enter animation run when it first opens.
				goInstantiate.SetActive (false);
			}

			//获得UI节点
			UINode uiNode =  goInstantiate.GetComponent<UINode>();
			if(uiNode == null)
			{
				// Prefabs without a UINode get one added, so every cached entry is a UINode.
				uiNode = goInstantiate.AddComponent<UINode>();
			}
			//设置从属关系
			uiNode.transform.parent = root;
			// Assigning transform.parent keeps the world transform, so the local scale is reset to
			// one to keep the prefab's own size under root.
			uiNode.transform.localScale = Vector3.one;

			//保存UI
			if(mUINodeDict.ContainsKey(uiName))
			{
				// An existing key that holds a destroyed node is overwritten, and a new name is
				// added.
				mUINodeDict[uiName] = uiNode;
			}
			else
			{
				mUINodeDict.Add(uiName, uiNode);
			}
			return uiNode;
		}

		#region 模拟“压栈”行为，非动画相关
		/// <summary>
		/// Removes all the addtive UI on the top of the stack
		/// </summary>
		/// <param name="onCompleted"></param>
		private void PopAddtive(Action onCompleted)
		{
			// The continuation is kept in a field because the recursive CloseUI callbacks read it
			// when the chain ends; calling again before a chain finishes replaces it.
			mOnPopAddtiveCompleted = onCompleted;
			PopStackAdditiveUINode ();
		}

		Action mOnPopAddtiveCompleted;
		/// <summary>
		/// Pops the addtive core.
		/// </summary>
		private void PopStackAdditiveUINode()
		{
			// The chain ends and runs the continuation when the stack is empty (CurrentNode is
			// null) or the top name is not cached.
			if(string.IsNullOrEmpty(CurrentNode) || !mUINodeDict.ContainsKey(CurrentNode))
			{
				if(mOnPopAddtiveCompleted != null)
					mOnPopAddtiveCompleted();
				return;
			}
			//如果当前栈元素只有一个，说明全部元素都退出了
			if (mUINodeStack.Count <= 0) {
				if(mOnPopAddtiveCompleted != null)
					mOnPopAddtiveCompleted();
				return;
			}
			var uinode = mUINodeDict[CurrentNode];
			//如果当前不是加量的UI，那就直接返回
			if(uinode == null || !uinode.IsAdditive)
			{
				// The chain stops at the first non-additive node and leaves it open for the caller
				// to close.
				if(mOnPopAddtiveCompleted != null)
					mOnPopAddtiveCompleted();
				return ;
			}


			//关闭当前ui并且出栈
			CloseUI(CurrentNode, delegate () {
				// Pops only after the exit animation, then recurses. [Main, A+, B+] closes and
				// pops B, then A, then stops at Main.
				mUINodeStack.Pop();
                PopStackAdditiveUINode();
			});
		}
		#endregion

		/// <summary>
		/// 刷新显示
		/// </summary>
		public void Repaint()
		{
			// OpenUI calls this after activating a node and before notifying listeners.
			RootPanel.Refresh();
		}

		#region 打开 && 关闭 UI
		private void OpenUI(string uiName ,params object[] param)
		{
			// OpenUI never loads anything; the name must already be in the cache.
			if(string.IsNullOrEmpty(uiName)
			   || !mUINodeDict.ContainsKey(uiName))
			{
				LoggerSingleton<AppLogger>.Info("doesn't exist UI named '" + uiName  + "'");
				return;
			}
			LoggerSingleton<AppLogger>.Info("Begin open \"{0}\"", uiName);
			UINode node = mUINodeDict[uiName];
			if(node != null)
			{
				// Only an inactive node runs OnInit. If that succeeds, the order is: register the
				// observer, activate, OnOpenNode, repaint, notify, then the enter animation, with
				// the state set to Openned in the animation callback.
				if(!node.gameObject.activeSelf)
				{
					node.cycle = UICycle.OnInit;
					// When OnInit returns false the node stays inactive. The callers have already
					// changed the stack (Push before this call, the additive path right after it)
					// and still run their completion callbacks.
					if(node.OnInit(param))
					{
						// Paired with the removal in CloseUI, so a node receives "MessagetDot"
						// only while it is open.
						NotificationCenter.GetInstance().AddObsever ("MessagetDot", node.OnMessageDot);
						node.gameObject.SetActive(true);
						node.cycle = UICycle.OnOpen;
						node.OnOpenNode();
						Repaint();
						//调用OnOpenNode之后
						OnOpenUINode(uiName);
						node.cycle = UICycle.OnOpenAnimation;//播放打开动画时，仍然能收到点击事件
						node.EnterAnimation(delegate() {
							//进场动画播放完毕
							node.cycle = UICycle.OnOpenAnimationFinished;
							
							OnEnterAnimationFinished(uiName);
							
							node.cycle = UICycle.Openned;
						});
					}
					else
					{
						LoggerSingleton<AppLogger>.Error("\"{0}\" init failed", uiName);
					}
				}
				else
				{
					LoggerSingleton<AppLogger>.Info("\"{0}\" already openned, now just call function \"OnOpenNode\".", uiName);
					// An already active node only gets OnOpenNode and the open listeners again;
					// param is not passed, and there is no OnInit or animation.
					node.OnOpenNode();//已经打开，则调用OpenNode
					OnOpenUINode(uiName);
				}
			}
			else
			{
				LoggerSingleton<AppLogger>.Error("\"{0}\" is null. May be you already destroy it.", uiName);
			}
		}

		/// <summary>
		/// 关闭UI
		/// </summary>
		/// <param name="uiName">UI名称</param>
		/// <param name="onExitAnimationFinished">关闭UI之后的回调</param>
		/// <param name="param">参数</param>
		private void CloseUI(string uiName, EventDelegate.Callback onExitAnimationFinished = null,params object[] param)
		{
			// An empty or uncached name counts as already closed, so the callback runs at once;
			// pushing onto an empty stack relies on this.
			if(string.IsNullOrEmpty(uiName) || !mUINodeDict.ContainsKey(uiName))
			{
				//这里不需要打印log，因为刚开始进来的时候是没有UI的
				if(onExitAnimationFinished != null)
					onExitAnimationFinished();
				return;
			}

			LoggerSingleton<AppLogger>.Info("Begin close {0}", uiName);
			UINode node = mUINodeDict[uiName];
			if(node != null)
			{
				if(node.gameObject.activeSelf)
				{
					node.cycle = UICycle.OnExit;
					// When OnExit returns false, only an error is logged. The callback never runs,
					// so the stack change that Push, PopCurrent or ReplaceCurrent placed in it
					// never happens.
					if(node.OnExit(param))
					{
                        UIDialogManager.Instance.OnUINodeClosed(uiName);
						NotificationCenter.GetInstance().RemoveObsever ("MessagetDot", node.OnMessageDot);
						node.cycle = UICycle.OnExitAnimation;
						// Inside the callback, the node is deactivated and OnCloseNode runs before
						// the caller's callback. The static onExitAnimationFinished listeners run
						// last, after the caller has already updated the stack and opened the next
						// node.
						node.ExitAnimation(delegate() {
							//退场动画播放完毕。界面上已经没有任何UI了
							node.cycle = UICycle.OnExitAnimationFinished;
							node.gameObject.SetActive(false);
							node.cycle = UICycle.OnClosed;
							node.OnCloseNode();
							
							if(onExitAnimationFinished != null)
								onExitAnimationFinished();
							
							OnExitAnimationFinished(uiName);
						});
					}
					else
					{
						LoggerSingleton<AppLogger>.Error("\"{0}\" exit failed.", uiName);
					}
				}
				else
				{
					// Closing an inactive node still calls the callback.
					LoggerSingleton<AppLogger>.Info("\"{0}\" is already not visible.", uiName);
					if(onExitAnimationFinished != null)
						onExitAnimationFinished();
				}
			}
			else
			{
				// A destroyed node is logged, and the callback is not called.
				LoggerSingleton<AppLogger>.Error("\"{0}\" is null. May be you already destroy it.", uiName);
			}
		}

        /// <summary>
        /// UINode的生命周期会在UIMgr中回调，固打开结束和关闭结束的回调可以相应设置
        /// 只有打开结束的回调在这里仅仅向TuitionMgr报告UI打开结束。
        /// 因为其它回调都在UINode中
        /// </summary>
        /// <param name="uiName">当前UINode的名字</param>
		private void OnOpenUINode(string uiName)
		{
            // The tuition manager is told before the static onOpenNode listeners run.
            TuitionMgr.Instance.OnUINodeOpen(uiName);

			if ( onOpenNode != null )
			{
				onOpenNode( uiName );
			}
		}

        /// <summary>
        /// 当UI动画进场结束后
        /// </summary>
        /// <param name="uiName"></param>
		private void OnEnterAnimationFinished( string uiName )
		{
			// Tuition is started from this UI only after its enter animation finishes, and before
			// the static listeners run.
			TuitionMgr.Instance.BeginTuitionFromUI(uiName);

			if ( onEnterAnimationFinished != null )
			{
				onEnterAnimationFinished(uiName);
			}
		}
        /// <summary>
        /// 当UI动画退场结束后
        /// </summary>
        /// <param name="uiName"></param>
		private void OnExitAnimationFinished( string uiName )
		{
			if ( onExitAnimationFinished!= null )
			{
				onExitAnimationFinished( uiName);
			}
		}
		#endregion

		#region 设置、还原 当前活动的UI层级
		/// <summary>
		/// 设置当前活动的UI层级为顶部
		/// </summary>
		/// <param name="prefabGameObject"></param>
		public void SetLayerDepth(GameObject prefabGameObject)
		{
			// Each layer keeps its objects in registration order. The object at index i gets root
			// depth i*10, and its child panels keep their last digit: at i=2, children at 13 and 5
			// become 23 and 25 and the root becomes 20, so each object has ten depth slots.
			UIPanel up = prefabGameObject.GetComponent<UIPanel>();
            UIPanel[] ups = prefabGameObject.GetComponentsInChildren<UIPanel>(true);
			if(mLayerDict.ContainsKey(prefabGameObject.layer))
			{
				if(mLayerDict[prefabGameObject.layer].Count >0)
				{
					//层已经存在UI
					mLayerDict[prefabGameObject.layer].Add(prefabGameObject);
					// Every registration renumbers all objects on the layer, so the most recently
					// registered object gets the highest depths.
					for(int i= 0; i < mLayerDict[prefabGameObject.layer].Count; i++)
                    {
						GameObject go = mLayerDict[prefabGameObject.layer][i];
						UIPanel iup = go.GetComponent<UIPanel>();
                        UIPanel[] iups = go.GetComponentsInChildren<UIPanel>(true);
                        // GetComponentsInChildren includes the object's own and inactive panels,
                        // so children are renumbered only when more than the root panel exists;
                        // the root is then set to i*10.
                        if (iups.Length > 1)
                        {
                            foreach (UIPanel iupchild in iups)
                            {
                                iupchild.depth = i*10+ iupchild.depth % 10;  
                            } 
                        }
						iup.depth = i * 10;
					}
				}
				else
				{
					//层原来是清空的
					mLayerDict[prefabGameObject.layer].Add(prefabGameObject);
                    // The first object on an emptied layer gets slot 0, keeping only the last
                    // digit of each child panel's depth.
                    if (ups.Length > 1)
                    {
                        foreach (UIPanel upchild in ups)
                        {
                            upchild.depth =  upchild.depth % 10;
                        }
                    }
					up.depth = 0;
				}
			}
			else
			{
				List<GameObject> upnews = new List<GameObject>();
				upnews.Add(prefabGameObject);
				mLayerDict.Add(prefabGameObject.layer, upnews);
                if (ups.Length > 1)
                {
                    foreach (UIPanel upchild in ups)
                    {
                        upchild.depth =upchild.depth % 10;
                    }
                }
				up.depth = 0;
			}
            // Realigns the blur background under the top blur entry after the depths have changed.
            BlurOnLayerChanged();
		}

		/// <summary>
		///  还原当前活动的UI层级（一般是prefab被隐藏或者destroy）
		/// </summary>
		/// <param name="prefabGameObject"></param>
		public void RestoreLayerDepth (GameObject prefabGameObject)
		{
			UIPanel up = prefabGameObject.GetComponent<UIPanel>();
			// Removes the object from its layer's list, so the next SetLayerDepth renumbering
			// skips it; the remaining objects keep their depths until then. For a layer that was
			// never registered, the object's root panel depth is reset to 0.
			if (mLayerDict.ContainsKey(prefabGameObject.layer))
			{
				//层存在UI
				for (int i = 0;i < mLayerDict [prefabGameObject.layer].Count; i++)
				{
					if(mLayerDict[prefabGameObject.layer].Contains(prefabGameObject))
					{
						mLayerDict[prefabGameObject.layer].Remove(prefabGameObject);
					}
				}
			}
			else
			{
				//层里面没有UI
				up.depth = 0;
			}
		}
		#endregion

		#region 强制开启关闭事件，容易引起BUG。这里禁止外部使用。
		/// <summary>
		/// Counts outstanding DisableTouch calls; the mask is hidden only when the count falls to
		/// zero or ForceEnableTouch is called.
		/// </summary>
		private int mDisableCount = 0;
		public void DisableTouch()
		{
			mDisableCount++;
			eventMask.SetActive(true);
			// Moving the mask to the top UI layer places it above all other UI so it catches
			// clicks.
			NGUITools.SetLayer(eventMask, LayerUtils.LayerUIToppest);
		}

        public void EnableTouch()
		{
			// Two DisableTouch calls followed by one EnableTouch leave the count at 1 and the mask
			// stays active; at 0 or below, the count is reset to 0.
			mDisableCount--;
			if(mDisableCount <= 0)
			{
				ForceEnableTouch();
			}
		}

		/// <summary>
		/// 强行还原这个阻挡点击的节点
		/// </summary>
		public void ForceEnableTouch()
		{
			// Clears the count no matter how many DisableTouch calls are outstanding.
			mDisableCount = 0;

			eventMask.SetActive(false);
		}
		#endregion

		#region 模糊文字遮罩
		public bool IsBlur
		{
			get {
				return mBlurStack.Count > 0;
			}
		}

		/// <summary>
		/// Keeps the background panel one depth below the top entry's foreground panel and on its
		/// layer; SetLayerDepth calls this.
		/// </summary>
		void BlurOnLayerChanged ()
		{
			//调整背景的层级到当前最上方UI的下方
			if (mBlurStack.Count <= 0)
				return;
			var peekBlurData = mBlurStack.Peek();
			var foregroundPanel = peekBlurData.foregroundUI.GetComponent<UIPanel>();
			blurBackgroundPanel.depth = foregroundPanel.depth - 1;
			NGUITools.SetLayer(blurBackgroundPanel.gameObject, peekBlurData.foregroundUI.layer);
		}

		/// <summary>
		/// 背景UI模糊处理过度，代码优化，模糊——背景UI文字模糊
		/// 功能： 拍下当前UI画面，模糊后作为背景显示
		/// </summary>
		void BlurUI(Texture textureOnCamera = null)
		{
			// Without a stored texture, the MainUICamera image is blurred into a RenderTexture,
			// copied into a new Texture2D and shown tinted.
			if (textureOnCamera == null) {
							
				if (blurBackgroundTexture.gameObject.activeSelf) {
					//如果已经模糊了，此时是隐藏的panel，计算mainTexture的时候会引起NGUI报错。所以隐藏前所有重置为白色
					blurBackgroundTexture.color = Color.white;
					blurBackgroundPanel.Refresh ();
				}
				RenderTexture rtSmall = XMobileBlur.BlurTexture (Instance.MainUICamera);
				Texture2D t2dSmall = new Texture2D (rtSmall.width, rtSmall.height, TextureFormat.RGB24, rtSmall.useMipMap);
				// ReadPixels reads from RenderTexture.active, so the blurred target must be made
				// active before the copy.
				RenderTexture.active = rtSmall;
				t2dSmall.ReadPixels (new Rect (0f, 0f, rtSmall.width, rtSmall.height), 0, 0);
				t2dSmall.Apply ();
				blurBackgroundTexture.mainTexture = t2dSmall;
				// Multiplies the snapshot by 80/255, about 31% brightness, to darken it behind the
				// foreground.
				blurBackgroundTexture.color = new Color (80 / 255f, 80 / 255f, 80 / 255f);
			} else {
				// A stored texture is reused as it is; the tint keeps whatever value was last set.
				blurBackgroundTexture.mainTexture = textureOnCamera;
			}
						
			blurBackgroundTexture.gameObject.SetActive (true);
			// When the widget has no panel yet, NGUI is told to build its draw calls right away.
			if (blurBackgroundTexture.panel == null) {
				NGUITools.ImmediatelyCreateDrawCalls (blurBackgroundTexture.gameObject);
			}
		}
		/// <summary>
		/// 背景UI模糊处理过度，代码优化，模糊——背景场景模糊
		/// 功能： 拍下当前场景画面，模糊后显示
		/// </summary>
		public void BlurScene()
		{
			// Does nothing while no sea surface is active.
			if (SeaSurfaceManager.Instance.ActiveSurface.Count <= 0)
				return;
			// The scene blur sits one depth below the UI blur background.
			sceneBlurPanel.depth = blurBackgroundPanel.depth - 1;
			// The blurred RenderTexture from Camera.main is assigned directly, without copying it
			// to a Texture2D.
			RenderTexture rtSmall = XMobileBlur.BlurTexture(Camera.main);
			//显示
			sceneBlurTexture.mainTexture = rtSmall;

			sceneBlurTexture.gameObject.SetActive(true);
		}

		/// <summary>
		/// 背景UI模糊处理过度，代码优化：让代码更有逻辑.
		/// 增加系统函数。DismissBlurUI,DismissBlurScene
		/// </summary>
		void DismissBlurUI()
		{
			blurBackgroundTexture.gameObject.SetActive (false);
			// Only the reference is cleared; DismissBlur destroys the texture owned by the popped
			// entry.
			blurBackgroundTexture.mainTexture = null;
			blurBackgroundPanel.Refresh();
		}
		/// <summary>
		/// 背景UI模糊处理过度，代码优化：让代码更有逻辑.
		/// 增加系统函数。DismissBlurUI,DismissBlurScene
		/// </summary>
		public void DismissBlurScene()
		{
			sceneBlurTexture.gameObject.SetActive(false);
			sceneBlurTexture.mainTexture = null;
		}
		
		/// <summary>
		/// UI模糊优化,子函数分离：
		/// onBlurOverUI是主入口，,调用UICamera，绘制模糊的屏幕背景；。
		/// BlurScene调用MainCamera，绘制模糊的屏幕背景；。
		/// </summary>
		/// <param name="uiOverBlur">Ui over blur.</param>
		public void Blur(GameObject uiOverBlur)
		{
			if(uiOverBlur == null)
			{
				return;
			}
			BlurData blurData = null;
			// When the requested foreground already owns the top entry, its stored texture is
			// shown again, with no new capture and no new entry.
			if(mBlurStack.Count > 0 && mBlurStack.Peek() != null && mBlurStack.Peek().foregroundUI == uiOverBlur)
			{
				//如果要模糊当前处于模糊栈顶的UI，那么直接装载之前对当前UI的模糊结果，无需重新模糊
				blurData = mBlurStack.Peek();
				BlurUI(blurData.textureOnCamera);
			}
			else
			{
				// The scene blur is shown, the UI snapshot is taken, and the scene blur is hidden
				// again, so it is visible only while BlurUI captures.
				BlurScene();
				BlurUI(null);
				DismissBlurScene();
				//将blur数据入栈
				blurData = new BlurData();
				blurData.foregroundUI = uiOverBlur;
				// The new entry owns the Texture2D that BlurUI just created.
				blurData.textureOnCamera = blurBackgroundTexture.mainTexture;
				// Recorded before the background is moved below uiOverBlur, so DismissBlur can put
				// the panel back where it was.
				blurData.originalDepth = blurBackgroundPanel.depth;
				blurData.originalLayer = blurBackgroundPanel.gameObject.layer;
				mBlurStack.Push(blurData);

				// Only the first entry fires onBlur, saves and zeroes the main camera's culling
				// mask, and remembers and disables the active sea surfaces; nested blurs skip
				// this.
				if (mBlurStack.Count == 1) {
					if (onBlur != null) {
						onBlur();
					}
					//处理autoExpore，防止背景亮度不正常
					if (Camera.main != null) {
						// Keyed by the camera object; DismissBlur restores the mask only if
						// Camera.main is still a camera saved here.
						mBackupedMainCameraCullingMaskDict [Camera.main] = Camera.main.cullingMask;
						Camera.main.cullingMask = 0;				 
					}
					//处理海面
					mActivedSeaSurfaceBeforeBlur.Clear();
					foreach(var pair in SeaSurfaceManager.Instance.ActiveSurface)
					{
						mActivedSeaSurfaceBeforeBlur.Add(pair.Key);
					}
					
					SeaSurfaceManager.Instance.DisableAllSeaSurface();
				}
			}
			//调整背景的层级到当前最上方UI的下方
			UIPanel up = uiOverBlur.GetComponent<UIPanel>();
			// uiOverBlur needs a UIPanel here; a foreground at depth 20 puts the background at 19.
			blurBackgroundPanel.depth = up.depth - 1;
			NGUITools.SetLayer(blurBackgroundPanel.gameObject, uiOverBlur.layer);
		}

		/// <summary>
		/// 去除当前栈顶的模糊
		/// </summary>
		public void DismissBlur()
		{
			if(mBlurStack.Count == 0)
			{
				return;
			}

			//去掉栈顶后，显示新的栈顶模糊，若栈为空，则取消模糊
			BlurData bd = mBlurStack.Pop();
			//恢复原来的层级
			blurBackgroundPanel.depth = bd.originalDepth;
			NGUITools.SetLayer(blurBackgroundPanel.gameObject, bd.originalLayer);
			Destroy(bd.textureOnCamera);

			if(mBlurStack.Count > 0)
			{
				// The new top entry's foreground matches the top, so Blur reuses its stored
				// texture and realigns the background without a new capture.
				Blur(mBlurStack.Peek().foregroundUI);
			}
			else
			{
				DismissBlurUI();
				if(onDismissBlur != null)
					onDismissBlur();
				//海面
				if(SeaSurfaceManager.Instance.ActiveSurface.Count == 0 && mActivedSeaSurfaceBeforeBlur.Count > 0 )
				{
					// Sea surfaces are restored only if none became active during the blur; the
					// remembered names are enabled between BeginEnable and EndEnable.
					SeaSurfaceManager.Instance.BeginEnable();
					for(int i = 0;i < mActivedSeaSurfaceBeforeBlur.Count;i++ )
					SeaSurfaceManager.Instance.EnableSeaSurface(mActivedSeaSurfaceBeforeBlur[i]);
					SeaSurfaceManager.Instance.EndEnable();
				}
				mActivedSeaSurfaceBeforeBlur.Clear();
				//autoExpore处理
				if (Camera.main != null && mBackupedMainCameraCullingMaskDict.ContainsKey(Camera.main)) {
					// Restores the culling mask saved by the first Blur.
					Camera.main.cullingMask = mBackupedMainCameraCullingMaskDict [Camera.main];
				}
			}
		}

		/// <summary>
		/// 将栈中元素置顶
		/// </summary>
		/// <param name="uiOverBlur"></param>
		public void BringBlurToTop(GameObject uiOverBlur)
		{
			// Moves the entry for uiOverBlur to the top and keeps the others in order. For a stack
			// [C,B,A] (top first), bringing A gives [A,C,B].
			var stack = new Stack<BlurData>();
			while(mBlurStack.Count > 0 && mBlurStack.Peek().foregroundUI != uiOverBlur)
			{
				var data = mBlurStack.Pop();
				stack.Push(data);
			}
			BlurData topData = null;
			if (mBlurStack.Count > 0) {
				topData		 = mBlurStack.Pop();
			}
			while(stack.Count > 0)
			{
				mBlurStack.Push(stack.Pop());
			}

			// When no entry matched, all entries are back in place and a new blur is created
			// through Blur.
			if (topData != null) {
				mBlurStack.Push(topData);
				// Only the background's depth and layer move; its texture is left as it was.
				var up = uiOverBlur.GetComponent <UIPanel>();
				blurBackgroundPanel.depth = up.depth - 1;
				NGUITools.SetLayer (blurBackgroundPanel.gameObject, uiOverBlur.layer);
			} else {
				Blur(uiOverBlur);
			}
		}

		public bool IsBlurBackground(GameObject go)
		{
			if(go == null)
			{
				return false;
			}
			// Checks every entry, not only the top one.
			foreach(var data in mBlurStack)
			{
				if(data.foregroundUI == go)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 模糊背景上，有object被点击。
		/// </summary>
		public void OnBlurClick()
		{
			if(onBlurClick != null)
				onBlurClick();
		}
		#endregion
		
		#region 是否有需要提到最前面的UI
		/// <summary>
		/// 是否有UIToppest层上的UIDialog等，包括UINode，UIPopupBoxBase等，
		/// </summary>
		/// <returns></returns>
		public bool HasUIToppestUIActive()
		{
			//遍历所有根节点
			var tran = transform;
			// Only direct children of this transform are examined, not deeper descendants.
			var children = tran.childCount;
			for(int i = 0;i < children;i++)
			{
				var child = tran.GetChild(i);
				//如果这个节点是深度最高的（所有UI层级之上）
				if(child.gameObject.activeInHierarchy && child.gameObject.layer == LayerUtils.LayerUIToppest)
				{
					//再检查这个根节点上是否有(Component Count&&UIPanel)&&((isUINode||UIDialog||isUIPopBox)
					//此处修改，从Dialog中过滤掉UI模块。UINode.
					//修复bug：关门的时候，出现强制拉入登陆框
					var coms = child.GetComponents<MonoBehaviour>();
					// The child needs a UIPanel and more than one MonoBehaviour; the UIPanel
					// counts as one, so a child with only a panel never matches.
					if(coms != null && coms.Length > 1 && child.GetComponent<UIPanel>())
					{
						for(int j = 0;j < coms.Length;j++)
						{
							var mono = coms[j];
							// Returns on the first component of any of these types.
							if(mono is UINode
							   || mono is UIDialog
							   || mono is UIPopupBoxBase
							   || mono is UIInputBox
							   || mono is UINotifyBattle)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		#endregion

	}
}
