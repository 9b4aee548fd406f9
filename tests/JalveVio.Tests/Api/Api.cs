using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace JalveVio.Tests
{
    /// <summary>The API access menu in its plainest form, a free port and HTTP calls.</summary>
    public class Api
    {
        public readonly TestScene scene;
        public readonly APIAcessMenu menu;
        public readonly JalveVioToggle toggle;
        public readonly TMP_InputField portField;
        /// <summary>
        /// Port that Send uses when no toPort is given; Live sets it, and tests overwrite it before
        /// retyping the field so later requests follow the server.
        /// </summary>
        public int port;

        public Api(TestScene scene)
        {
            this.scene = scene;
            GameObject go = new GameObject("API Access Menu");
            // The object stays inactive while components are added and private fields are set, so
            // Unity defers the components' activation callbacks until serverLiveToggle and
            // portInput are in place.
            go.SetActive(false);
            go.transform.SetParent(scene.root.transform, false);
            toggle = go.AddComponent<JalveVioToggle>();
            StudioIntInputField field = go.AddComponent<StudioIntInputField>();
            // One TMP_InputField is both the StudioIntInputField's inner field and the one tests
            // type into, so typed text reaches the menu's port input.
            portField = field.inputField = go.AddComponent<TMP_InputField>();
            menu = go.AddComponent<APIAcessMenu>();
            Fields.Set(menu, "serverLiveToggle", toggle);
            Fields.Set(menu, "portInput", field);
            go.SetActive(true);
            // Clicking the toggle calls SetServerLive with the toggle's new value; Live and the
            // tests start and stop the server this way.
            toggle.onValueChanged.AddListener(menu.SetServerLive);
            menu.Configure();
            scene.Frames(1);
        }

        /// <summary>Types a free port in the menu's range and turns the server on with the toggle.</summary>
        public Api Live()
        {
            port = FreePort();
            scene.Type(portField, port.ToString());
            toggle.OnPointerClick(null);
            Assert.True(APIManager.Instance.ServerLive);
            return this;
        }

        /// <summary>
        /// Draws ports from the dynamic range 49152–65535 (Next excludes 65536) until one can be
        /// bound on loopback, then releases it. A port whose Start throws SocketException is
        /// skipped, and the loop has no attempt limit.
        /// </summary>
        public static int FreePort()
        {
            System.Random random = new System.Random();
            while (true)
            {
                int p = random.Next(49152, 65536);
                try
                {
                    TcpListener l = new TcpListener(IPAddress.Loopback, p);
                    l.Start();
                    l.Stop();
                    return p;
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>Sends from a background task while the engine loop runs frames.</summary>
        public (int code, string reason, string body) Send(string method, string path, string body = null, int? toPort = null)
        {
            // A new HttpClient with an 8 second timeout is made per call; a timeout or connection
            // error faults the task, and t.Result then throws it wrapped in an AggregateException.
            System.Threading.Tasks.Task<(int, string, string)> t = System.Threading.Tasks.Task.Run(async () =>
            {
                using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + (toPort ?? port) + path);
                if (body != null)
                {
                    request.Content = new StringContent(body);
                }
                HttpResponseMessage response = await client.SendAsync(request);
                return ((int)response.StatusCode, response.ReasonPhrase, await response.Content.ReadAsStringAsync());
            });
            // Polling IsCompleted between frames keeps the engine loop running while the request
            // is in flight, instead of blocking on Result straight away.
            Assert.True(scene.FramesUntil(() => t.IsCompleted));
            return t.Result;
        }

        /// <summary>
        /// Asserts status 200 and then parses the body as a JSON object; any other status fails the
        /// test before parsing.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Get(string path)
        {
            (int code, string reason, string body) r = Send("GET", path);
            Assert.Equal(200, r.code);
            return Newtonsoft.Json.Linq.JObject.Parse(r.body);
        }
    }
}
