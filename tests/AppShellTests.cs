/*
 * Drives the launched app through text commands and checks both the replies and the Unity log
 * lines those commands produce. Each instance subscribes to Debug.Logged when it is built and
 * unsubscribes in Dispose. xUnit builds a new instance for each test, so the captured log holds
 * only one test's lines. The tests cover queued Facebook event delivery, the stored tracking
 * status, the JSON POST helper, the native info string and audio muting after platform-open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace DevilLink2.Tests
{
    public sealed class AppShellTests : HostSession
    {
        /// <summary>
        /// Each entry is the LogType name, a colon and a space, then the message; the Contains and
        /// Equal checks below match against exactly this shape.
        /// </summary>
        readonly List<string> log = new List<string>();
        void Record(LogType type, string text) => log.Add(type + ": " + text);
        public AppShellTests() { UnityEngine.Debug.Logged += Record; }
        /// <summary>
        /// Unsubscribing before base disposal stops later log output from landing in a finished
        /// test's list.
        /// </summary>
        public override void Dispose() { UnityEngine.Debug.Logged -= Record; base.Dispose(); }

        [Fact]
        public void FacebookEventsWaitForInitThenGoOutInOrder()
        {
            Launch();
            // Data that is not JSON is skipped and does not stop the events queued after it.
            Do("fb-event addtowishlist {bad");
            Do("fb-event addtocart {\"value\":2.5,\"currency\":\"USD\"}");
            // Before fb-init, an event is held back and this line is logged instead of a send.
            Assert.Contains("Log: [AppRuntimes] Fb not initialized!!", log);
            Do("fb-event {\"value\":1}");
            // An event with no name is dropped with a warning rather than queued.
            Assert.Contains("Warning: Ignored FB event with an empty event name.", log);
            Assert.DoesNotContain(log, l => l.Contains("[Facebook] event"));
            Do("fb-init 123 token");
            Do("fb-event completeregistration {\"value\":1,\"currency\":\"EUR\"}");
            Do("fb-event purchased {\"value\":9.99,\"currency\":\"USD\"}");
            Do("fb-event level_up {}");
            Do("fb-event level_up {");
            // Only sent lines count. The nameless event and the trailing level_up with
            // unterminated JSON never appear. The queued add_to_cart goes out first after init,
            // ahead of the events issued later.
            var sent = log.Where(l => l.Contains("[Facebook] event") || l.Contains("[Facebook] purchase")).ToList();
            // The purchased name yields a purchase line rather than an event line, and an empty
            // object gives value=0 with an empty currency.
            Assert.Equal(new[] {
                "Log: [Facebook] event fb_mobile_add_to_cart value=2.5 fb_currency=USD",
                "Log: [Facebook] event fb_mobile_complete_registration value=1 fb_currency=EUR",
                "Log: [Facebook] purchase 9.99 USD fb_currency=USD",
                "Log: [Facebook] event level_up value=0 fb_currency=" }, sent);
        }

        [Fact]
        public void TrackingAnswerIsStoredForInit()
        {
            Launch();
            // The att command answers with the stored status, and the same value must land in
            // PlayerPrefs under LOCAL_ATT_STATUS; the default of 0 passed to GetInt makes a
            // missing key fail the check.
            Assert.Contains("ATT status stored: 3", Do("att"));
            Assert.Equal(3, PlayerPrefs.GetInt("LOCAL_ATT_STATUS", 0));
        }

        [Fact]
        public async Task PostSendsJsonAndReportsFailures()
        {
            var listener = new HttpListener(); int port = FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/"); listener.Start();
            // Serves exactly two requests and echoes each request body and content type back as
            // JSON; the /fail path answers 500 so the error branch can be seen.
            var served = Task.Run(async () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                    var reply = Encoding.UTF8.GetBytes("{\"got\":" + body + ",\"type\":\"" + context.Request.ContentType + "\"}");
                    context.Response.OutputStream.Write(reply); context.Response.Close();
                }
            });
            Launch();
            Assert.Contains("response: {\"got\":{\"a\":1},\"type\":\"application/json\"}", Do("post http://127.0.0.1:" + port + "/ok {\"a\":1}"));
            string failed = Do("post http://127.0.0.1:" + port + "/fail {\"a\":1}");
            // A 500 reply is reported as a request error, and the body that the server did send is
            // not shown.
            Assert.Contains("request error: request error!", failed);
            Assert.Contains("response: (none)", failed);
            // WhenAny with a five-second delay bounds the wait, so a request that never arrives
            // cannot hang the test before the listener stops.
            await Task.WhenAny(served, Task.Delay(5000)); listener.Stop();
            // A fresh port with no listener makes the connection itself fail, and that must also
            // come back as a request error.
            Assert.Contains("request error:", Do("post http://127.0.0.1:" + FreePort() + "/ {}"));
        }
        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port, which is read back and then
        /// released for the HttpListener to use.
        /// </summary>
        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port; }

        [Fact]
        public void NativeInfoAnswersFromTheAppAndFreesItsString()
        {
            Launch();
            Environment.SetEnvironmentVariable("DEVILLINK2_ENABLE_UNITY_LOG", "1");
            Environment.SetEnvironmentVariable("DEVILLINK2_TEST_URL", "http://127.0.0.1:1/test");
            // The environment variables are set only around this call and cleared right after it,
            // so the second native-info sees them unset.
            string set = Do("native-info");
            Environment.SetEnvironmentVariable("DEVILLINK2_ENABLE_UNITY_LOG", null);
            Environment.SetEnvironmentVariable("DEVILLINK2_TEST_URL", null);
            Assert.Contains("EnableUnityLog: True", set);
            Assert.Contains("TestUrl: http://127.0.0.1:1/test", set);
            // An Outstanding count of zero means the string handed over by the native call was
            // released after it was read.
            Assert.Equal(0, NativeApi.AppInfo.Outstanding);
            string unset = Do("native-info");
            Assert.Contains("EnableUnityLog: False", unset);
            // Stripping carriage returns lets the empty TestUrl line match whether the output uses
            // CRLF or LF endings.
            Assert.Contains("TestUrl: \n", unset.Replace("\r", ""));
        }

        [Fact]
        public void PlatformOpenMutesMusicAndEffects()
        {
            Launch();
            Do("platform-open");
            // Opens the settings screen after platform-open; the half-second wait gives the screen
            // time to appear before it is read.
            Do("click StartButton"); Do("click SettingsEntry"); Do("wait 0.5");
            string settings = Screen();
            Assert.Contains("Music/Label \"MUSIC     OFF\"", settings);
            Assert.Contains("Sfx/Label \"SOUND EFFECTS     OFF\"", settings);
        }
    }
}
