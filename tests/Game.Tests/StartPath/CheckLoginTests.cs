/*
 * Runs the real Boot start-up against a local TestServer and checks the check-login step and the
 * splash loading bar. The server's check-login return code chooses the branch: 0 connects to the
 * game server, and 1 and 2 show the message box, where 2 opens the update URL and quits on tap.
 * Code 3 opens the maintenance pop-up with its time-left row. Another test points the check-login
 * port at a listener that accepts but never answers, to count the retries. The last one records
 * every loading-bar value to check how step progress maps onto spans and that the bar never moves
 * back.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.StartPath
{
    /// <summary>
    /// Boot's check-login step (CGIClient.CheckLogin against the check-login host, Boot.OnCheckLoginResponse) and
    /// the loading bar of the steps before it, through Boot's own start-up.
    /// </summary>
    public class CheckLoginTests
    {
        /// <summary>
        /// The maintenance pop-up as its prefab would give it, set as its instance.
        /// </summary>
        static UIServerMaintain InstallMaintain()
        {
            // Built inactive under the UI root with every field the pop-up uses, then stored as
            // UIServerMaintain's static mInstance.
            GameObject go = new GameObject("UIServerMaintain");
            go.SetActive(false);
            go.transform.parent = UIMgr.Instance.root;
            go.AddComponent<UIPanel>();
            UIServerMaintain maintain = go.AddComponent<UIServerMaintain>();
            maintain.labelTitle = Child(go, "Title").AddComponent<UILabel>();
            maintain.labelContent = Child(go, "Content").AddComponent<UILabel>();
            maintain.labelTimeLeft = Child(go, "TimeLeft").AddComponent<UILabel>();
            maintain.buttonClose = Child(go, "Close").transform;
            maintain.buttonReboot = Child(go, "Reboot").transform;
            maintain.transTimeLeft = Child(go, "TimeLeftRow").transform;
            maintain.blurTexture = Child(go, "Blur").AddComponent<UITexture>();
            BootScene.SetStatic(typeof(UIServerMaintain), "mInstance", maintain);
            return maintain;
        }

        /// <summary>
        /// Creates an empty named child under parent and returns it.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void CheckLogin_EachReturnCodeTakesItsBranch(int returnCode)
        {
            TestEngine.Init();
            BootScene.Reset();
            // Clearing the outer IP first makes its reappearance the signal that check-login was
            // answered.
            NetonUtils.SetOutterIPAddress(null);
            using (new TestServer(s => { s.CheckLoginReturnCode = returnCode; s.UpdateUrl = "http://127.0.0.1/update"; s.RemainingSeconds = 3600; }))
            {
                BootScene.Build(true);
                UIMessageBox box = UIMessageBox.Instance;
                UIServerMaintain maintain = InstallMaintain();
                Assert.True(TestEngine.RunUntil(() => NetonUtils.GetOutterIPAddress() != null, 20), "check-login answered");
                Assert.Equal("127.0.0.1", NetonUtils.GetOutterIPAddress());

                if (returnCode == 0)
                {
                    Assert.True(TestEngine.RunUntil(() => NetonClient.Instance.IsConnected, 10), "connects");
                    Assert.False(box.gameObject.activeSelf);
                }
                else if (returnCode == 1)
                {
                    Assert.True(TestEngine.RunUntil(() => box.gameObject.activeSelf, 5));
                    Assert.Contains("This account has beed disabled.", box.labelContent.text);
                }
                else if (returnCode == 2)
                {
                    Assert.True(TestEngine.RunUntil(() => box.gameObject.activeSelf, 5));
                    // Console output is captured only for the tap and one frame, and is restored
                    // in finally even if Frame throws.
                    var console = new StringWriter();
                    TextWriter old = Console.Out;
                    Console.SetOut(console);
                    try
                    {
                        BootScene.TapCenter(box);
                        // Frame returning false means the application quit after opening the
                        // update URL.
                        Assert.False(EngineLoop.Frame(), "quits");
                    }
                    finally
                    {
                        Console.SetOut(old);
                    }
                    Assert.Contains("[Application.OpenURL] http://127.0.0.1/update", console.ToString());
                }
                else
                {
                    Assert.True(TestEngine.RunUntil(() => maintain.gameObject.activeSelf, 5));
                    // Maintenance shows the time-left row and keeps the reboot button hidden, with
                    // the message box closed.
                    Assert.True(maintain.transTimeLeft.gameObject.activeSelf);
                    Assert.False(maintain.buttonReboot.gameObject.activeSelf);
                    Assert.False(box.gameObject.activeSelf);
                }
                // Only return code 0 may leave the client connected.
                Assert.False(returnCode != 0 && NetonClient.Instance.IsConnected);
            }
        }

        [Fact]
        public void CheckLogin_RetriesTwoTimeoutsAndAlertsOnTheThird()
        {
            TestEngine.Init();
            BootScene.Reset();
            // Port 0 lets the OS pick a free port; the listener accepts connections but never
            // reads or replies, so each check-login try times out.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            int accepted = 0;
            new Thread(() =>
            {
                // Counts accepted sockets until Stop makes AcceptSocket throw, which ends the
                // background thread quietly.
                try { while (true) { silent.AcceptSocket(); Interlocked.Increment(ref accepted); } } catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                using (new TestServer())
                {
                    // Set after TestServer starts and before Build, so Boot's check-login goes to
                    // the silent listener.
                    LocalConfiguration.Instance.CurrentServerConfig.cgiPort = ((IPEndPoint)silent.LocalEndpoint).Port;
                    BootScene.Build(true);
                    UIMessageBox box = UIMessageBox.Instance;
                    // Engine time only: each try waits 10 s of it.
                    for (int i = 0; i < 3000 && !box.gameObject.activeSelf; i++)
                    {
                        EngineLoop.Frame();
                        // Sleeping 1 ms every 20 frames gives the background thread time to
                        // accept; 3000 frames bound the loop.
                        if (i % 20 == 0) Thread.Sleep(1);
                    }
                    Assert.True(box.gameObject.activeSelf, "alert");
                    Assert.Contains("Check login timed out.", box.labelContent.text);
                    // A short wait lets the accept thread count the last connection: three tries
                    // in all, two retries plus the one that raises the alert.
                    Thread.Sleep(200);
                    Assert.Equal(3, accepted);
                }
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void LoadingStepQueue_MapsEachStepsProgressOntoItsSpan()
        {
            TestEngine.Init();
            BootScene.Reset();
            using (new TestServer())
            {
                Boot boot = BootScene.Build(true);
                var seen = new System.Collections.Generic.List<float>();
                // CheckUpdate ends at 0.8; PrepareData's own 0.3 (while the static data loads) maps to 0.8 + 0.2 * 0.3.
                Assert.True(TestEngine.RunUntil(() =>
                {
                    float value = boot.uiSplash.sliderProgressBar.value;
                    // Records a value only when it changes, so seen holds the sequence of distinct
                    // bar values.
                    if (seen.Count == 0 || seen[seen.Count - 1] != value) seen.Add(value);
                    return value >= 1f;
                }, 20), "loaded");
                Assert.Contains(seen, v => Math.Abs(v - 0.8f) < 1e-4);
                // 0.86 is 0.8 + 0.2 * 0.3: PrepareData's own 0.3 mapped onto its span from 0.8 to
                // 1.
                Assert.Contains(seen, v => Math.Abs(v - 0.86f) < 1e-4);
                for (int i = 1; i < seen.Count; i++) Assert.True(seen[i] >= seen[i - 1], "never backwards");
            }
        }
    }
}
