/*
 * Sends a login through a ScriptedGateway whose Answer returns a fixed JSON payload, then checks
 * what the client does with it. Codes that NetonTalk.CompleteRequest handles globally open the
 * message box and never call the caller's handler. Tapping the box then reboots, opens a URL and
 * quits, or only opens a URL, depending on the code. Any other payload reaches the handler, where
 * UIUtils.CheckResponseSucc reduces it to a single code.
 */
using System;
using System.Collections;
using Game.Tests.StartPath;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Neton
{
    /// <summary>
    /// NetonTalk.CompleteRequest's global answers and UIUtils.CheckResponseSucc, with answers from a scripted server.
    /// </summary>
    public class NetonTalkTests
    {
        /// <summary>
        /// UtilsJson.JsonDecode yields a Hashtable for a JSON object; the cast throws for anything
        /// else.
        /// </summary>
        static Hashtable Payload(string json)
        {
            return (Hashtable)UtilsJson.JsonDecode(json);
        }

        /// <summary>
        /// Sends a login (no session needed) and runs until it is answered or the message box opens.
        /// </summary>
        static bool SendAndWait(ScriptedGateway gateway, UIMessageBox box, out NetonTalk answered)
        {
            NetonTalk got = null;
            NetonUtils.SendNetonMsg(new NetonMsgLogin(new Hashtable()), t => got = t, 5f, t => { });
            // Stops as soon as the handler has run or the box has become active, so a global code
            // ends the wait without the handler; the timeout callback does nothing.
            ScriptedGateway.Run(() => got != null || box.gameObject.activeSelf, 5);
            answered = got;
            // Returns whether the box opened; answered stays null when the handler never ran.
            return box.gameObject.activeSelf;
        }

        [Theory]
        [InlineData("{\"ret\":-10,\"status\":-10}", null, "reboot")]
        [InlineData("{\"ret\":-11,\"status\":-11}", null, "reboot")]
        [InlineData("{\"ret\":-305,\"status\":-305,\"data\":{\"blocked_time\":\"1893456000\"}}", "https://www.facebook.com/ExampleGamePage/", null)]
        [InlineData("{\"ret\":-703,\"status\":-703,\"data\":{\"url\":\"http://127.0.0.1/new-app\"}}", "http://127.0.0.1/new-app", "quit")]
        public void CompleteRequest_GlobalCodesShowTheirDialogInsteadOfTheCallersHandler(string answer, string openedUrl, string then)
        {
            TestEngine.Init();
            new GameObject("GameStateMachine").AddComponent<Telnenex.SailCraft.Game.GameState.GameStateMachine>();
            UIMessageBox box = BootScene.InstallMessageBox(BootScene.UIRoot());
            string loaded = null;
            Action<string> onLoad = name => loaded = name;
            // SceneLoading reports each scene name, so a reboot shows up as loaded == "reboot".
            EngineLoop.SceneLoading += onLoad;
            var console = new System.IO.StringWriter();
            System.IO.TextWriter old = Console.Out;
            try
            {
                using (var gateway = new ScriptedGateway())
                {
                    gateway.Answer = m => Payload(answer);
                    gateway.Connect();
                    NetonTalk answered;
                    Assert.True(SendAndWait(gateway, box, out answered), "dialog shown");
                    Assert.Null(answered);

                    // Console output is captured only around the tap and one frame, where OpenURL
                    // is logged as "[Application.OpenURL] " followed by the URL.
                    Console.SetOut(console);
                    BootScene.TapCenter(box);
                    bool running = EngineLoop.Frame();
                    Console.SetOut(old);
                    if (openedUrl != null)
                    {
                        Assert.Contains("[Application.OpenURL] " + openedUrl, console.ToString());
                    }
                    // Frame returns false once the application quits, so running is false exactly
                    // in the "quit" rows.
                    Assert.Equal(then == "quit", !running);
                    Assert.Equal(then == "reboot" ? "reboot" : null, loaded);
                }
            }
            finally
            {
                // Restored again here in case an assertion threw before the first restore.
                Console.SetOut(old);
                EngineLoop.SceneLoading -= onLoad;
            }
        }

        [Theory]
        [InlineData("{\"ret\":-5,\"status\":0}", -5)]
        [InlineData("{\"status\":-3}", -3)]
        [InlineData("{\"data\":{}}", 0)]
        public void CheckResponseSucc_TakesRetElseStatusElseZero(string answer, int expected)
        {
            TestEngine.Init();
            UIMessageBox box = BootScene.InstallMessageBox(BootScene.UIRoot());
            using (var gateway = new ScriptedGateway())
            {
                gateway.Answer = m => Payload(answer);
                gateway.Connect();
                NetonTalk answered;
                SendAndWait(gateway, box, out answered);
                Assert.NotNull(answered);
                // Precedence: ret wins even when status is 0, status is used when ret is absent,
                // and the result is 0 when neither is present.
                Assert.Equal(expected, UIUtils.CheckResponseSucc(answered));
            }
        }
    }
}
