// The host's part of the engine: the plain components that the game's scenes hold (their art is not here).
using System;
using UnityEngine;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Common;

namespace GameHost
{
    /// <summary>
    /// Builds a scene's objects as the engine does on loading it: every object is made and its fields set while
    /// inactive, then the roots are activated in turn (Awake and OnEnable); Start follows on the next frame.
    /// </summary>
    public static class Scenes
    {
        public static void Build(string scene)
        {
            Console.WriteLine("[run] scene {0}", scene);
            if (scene == "boot") Activate(BuildBoot());
            else if (scene == "reboot") Activate(Root("Reboot", typeof(Reboot)));
            else if (scene == "hometown") Activate(Root("HomeTown", typeof(Telnenex.SailCraft.Game.Logic.HomeTown)));
            else if (scene == "guide" || scene == "playground") Activate(Root("Playground", typeof(Telnenex.SailCraft.Game.Logic.Playground)));
            else Console.WriteLine("[run] no objects for scene {0}", scene);
        }

        static GameObject[] BuildBoot()
        {
            GameObject camera = Root("Main Camera", typeof(Camera), typeof(Telnenex.SailCraft.Camera.MyCameraParams), typeof(Telnenex.SailCraft.Game.Camera.MainCamera));
            camera.tag = "MainCamera";
            // The scene's camera renders the world, none of the UI's layers
            camera.GetComponent<Camera>().cullingMask = ~(LayerUtils.LayerMaskUI | LayerUtils.LayerMaskUIToppest | LayerUtils.LayerMaskGuide | LayerUtils.LayerMaskExit);

            GameObject ui = BuildUIRoot();

            GameObject splashObject = Child(ui, "UISplash", typeof(UISplash));
            UISplash splash = splashObject.GetComponent<UISplash>();
            splash.sliderProgressBar = Child(splashObject, "ProgressBar", typeof(UISlider)).GetComponent<UISlider>();
            splash.labelTitle = Child(splashObject, "Title", typeof(UILabel)).GetComponent<UILabel>();
            splash.labelTips = Child(splashObject, "Tips", typeof(UILabel)).GetComponent<UILabel>();
            splash.labelVersion = Child(splashObject, "Version", typeof(UILabel)).GetComponent<UILabel>();
            splash.labelPercentage = Child(splashObject, "Percentage", typeof(UILabel)).GetComponent<UILabel>();

            GameObject bootObject = Root("Boot", typeof(Boot));
            Boot boot = bootObject.GetComponent<Boot>();
            boot.mainCamera = camera;
            boot.uiSplash = splash;
            boot.splashAudioSource = Child(bootObject, "SplashAudio", typeof(AudioSource)).GetComponent<AudioSource>();
            boot.splashAudioSource.clip = new AudioClip { name = "splash" };
            boot.checkUpdateAudioSource = Child(bootObject, "CheckUpdateAudio", typeof(AudioSource)).GetComponent<AudioSource>();
            boot.skipCheckUpdate = false;
            PathologicalGames.PoolManager.Pools.Create("FloatLabel").dontDestroyOnLoad = true;

            return new GameObject[]
            {
                camera,
                Root("UserInput", typeof(ScreenRaycaster), typeof(UserInput)),
                Root("FingerGestures", typeof(FingerGestures)),
                Root("SoundManager", typeof(Telnenex.SailCraft.Sound.SoundManager)),
                Root("NetonMgr", typeof(MELVITIA.Neton.NetonMgr)),
                Root("SDKBridge", typeof(Telnenex.SailCraft.Bridge.SDKBridge)),
                Root("GameStateMachine", typeof(Telnenex.SailCraft.Game.GameState.GameStateMachine), typeof(Telnenex.SailCraft.Game.Logic.TimeMgr)),
                Root("AssetBundleMgr", typeof(Telnenex.SailCraft.AssetBundle.AssetBundleMgr)),
                Root("RoomMgr", typeof(Telnenex.SailCraft.Game.Logic.RoomMgr)),
                Root("MyAtlasManager", typeof(Telnenex.SailCraft.Game.UI.Utils.MyAtlasManager)),
                ui,
                bootObject,
            };
        }

        /// <summary>The UI root, inactive, with the cameras, event mask and blur panels that UIMgr is given.</summary>
        public static GameObject BuildUIRoot()
        {
            GameObject ui = Root("UI Root", typeof(UIRoot), typeof(UIPanel), typeof(UIMgr), typeof(Telnenex.SailCraft.Game.UI.Dialog.UIDialogManager), typeof(HUDFPS), typeof(Telnenex.SailCraft.Game.UI.Utils.UIEffectManager));
            UIMgr uiMgr = ui.GetComponent<UIMgr>();
            uiMgr.root = ui.transform;
            // The UI's cameras, each rendering its layers above the last: UI, then UIToppest, then Guide and Exit (UIExit
            // takes the Exit layer to come out on top)
            UICameraOn(Child(ui, "Camera", typeof(Camera), typeof(UICamera), typeof(Telnenex.SailCraft.UICommon.BaseAspect)), LayerUtils.LayerMaskUI, 1);
            UICameraOn(Child(ui, "CameraToppest", typeof(Camera), typeof(UICamera)), LayerUtils.LayerMaskUIToppest, 2);
            UICameraOn(Child(ui, "CameraGuide", typeof(Camera), typeof(UICamera)), LayerUtils.LayerMaskGuide | LayerUtils.LayerMaskExit, 3);
            uiMgr.eventMask = Child(ui, "EventMask");
            uiMgr.sceneBlurPanel = Child(ui, "SceneBlur", typeof(UIPanel)).GetComponent<UIPanel>();
            uiMgr.sceneBlurTexture = Child(uiMgr.sceneBlurPanel.gameObject, "Texture", typeof(UITexture)).GetComponent<UITexture>();
            uiMgr.blurBackgroundPanel = Child(ui, "BlurBackground", typeof(UIPanel)).GetComponent<UIPanel>();
            uiMgr.blurBackgroundTexture = Child(uiMgr.blurBackgroundPanel.gameObject, "Texture", typeof(UITexture), typeof(UIButton)).GetComponent<UITexture>();
            // A tap on the blurred background calls UIMgr's OnBlurClick, as the designer bound it in the scene
            uiMgr.blurBackgroundTexture.GetComponent<UIButton>().onClick.Add(new EventDelegate(uiMgr, "OnBlurClick"));
            NGUITools.SetLayer(ui, LayerUtils.LayerUI);
            return ui;
        }

        static void UICameraOn(GameObject go, int cullingMask, float depth)
        {
            Camera camera = go.GetComponent<Camera>();
            camera.cullingMask = cullingMask;
            camera.depth = depth;
        }

        /// <summary>A root object, inactive until Activate, with the given components.</summary>
        static GameObject Root(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        static void Activate(params GameObject[] roots)
        {
            foreach (GameObject go in roots) go.SetActive(true);
        }
    }
}
