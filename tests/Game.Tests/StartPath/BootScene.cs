using System;
using System.Collections.Generic;
using System.Reflection;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using GameHost;
using Telnenex.SailCraft.AssetBundle;
using UnityEngine;

namespace Game.Tests.StartPath
{
    /// <summary>
    /// Builds the boot scene's objects as the host does (run/Scenes.cs), and a message box in place of its prefab
    /// (the art is not here), so that Boot's own start-up runs in a test.
    /// </summary>
    internal static class BootScene
    {
        /// <summary>
        /// Messages logged as warnings, errors or exceptions since Watch.
        /// </summary>
        public static readonly List<string> Logs = new List<string>();

        /// <summary>
        /// Forgets the process-wide state that a boot earlier in the process left behind (the checklist manager
        /// reads the persistent folder once), and starts collecting the log.
        /// </summary>
        public static void Reset()
        {
            SetStatic(typeof(CheckListMgr), "mInstance", null);
            Logs.Clear();
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type != LogType.Log)
                {
                    Logs.Add(condition + "\n" + stackTrace);
                }
            };
        }

        public static Boot Build(bool skipCheckUpdate)
        {
            // Not the first open (that path plays the splash battle): the flag Boot.Awake reads back.
            PlayerPrefs.SetInt("prefs_first_time_open", 0);
            TestSession.DropLastConnection();
            Scenes.Build("boot");
            Boot boot = (Boot)UnityEngine.Object.FindObjectOfType(typeof(Boot));
            boot.skipCheckUpdate = skipCheckUpdate;
            InstallMessageBox(GameObject.Find("UI Root"));
            return boot;
        }

        /// <summary>
        /// The UI root with the cameras and blur panels the pop-ups use.
        /// </summary>
        public static GameObject UIRoot()
        {
            GameObject ui = Scenes.BuildUIRoot();
            ui.SetActive(true);
            return ui;
        }

        /// <summary>
        /// The message box as its prefab would give it (labels, four buttons, the blur texture), set as
        /// UIMessageBox.Instance.
        /// </summary>
        public static UIMessageBox InstallMessageBox(GameObject ui)
        {
            GameObject go = new GameObject("UIMessageBox");
            go.SetActive(false);
            go.transform.parent = ui.transform;
            go.AddComponent<UIPanel>();
            UIMessageBox box = go.AddComponent<UIMessageBox>();
            box.labelTitle = Child(go, "Title", typeof(UILabel)).GetComponent<UILabel>();
            box.labelContent = Child(go, "Content", typeof(UILabel)).GetComponent<UILabel>();
            box.buttonCloseTrans = Child(go, "Close").transform;
            box.buttonLeftTrans = Child(go, "Left").transform;
            box.buttonCenterTrans = Child(go, "Center").transform;
            box.buttonRightTrans = Child(go, "Right").transform;
            box.labelButtonLeft = Child(box.buttonLeftTrans.gameObject, "Label", typeof(UILabel)).GetComponent<UILabel>();
            box.labelButtonCenter = Child(box.buttonCenterTrans.gameObject, "Label", typeof(UILabel)).GetComponent<UILabel>();
            box.labelButtonRight = Child(box.buttonRightTrans.gameObject, "Label", typeof(UILabel)).GetComponent<UILabel>();
            box.blurTexture = Child(go, "Blur", typeof(UITexture)).GetComponent<UITexture>();
            SetStatic(typeof(UIMessageBox), "mInstance", box);
            return box;
        }

        /// <summary>
        /// The callback of the message box's centre button (what a tap on it runs).
        /// </summary>
        public static void TapCenter(UIMessageBox box)
        {
            Delegate callback = (Delegate)typeof(UIMessageBox).GetField("mOnButtonCenterClickCallback", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            callback.DynamicInvoke();
        }

        public static object Invoke(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }
    }
}
