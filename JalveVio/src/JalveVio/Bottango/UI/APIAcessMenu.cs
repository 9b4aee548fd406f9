/*
 * Binds the API server's live toggle and port field to APIManager and ProjectDefaults. The port
 * field only stages an edited value in a local variable. The value is written to the project
 * defaults when the field loses focus, and a running server is restarted so it uses the new port.
 * Configure must run before the toggle or field is used, since it subscribes the focus-end
 * handler.
 */
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class APIAcessMenu : MonoBehaviour
    {
        [SerializeField] private JalveVioToggle serverLiveToggle;
        [SerializeField] private StudioIntInputField portInput;

        public void Configure()
        {
            serverLiveToggle.SetState(APIManager.Instance.ServerLive, false);
            // Captured by both lambdas below, so a typed value survives until focus ends even
            // though the getter keeps reporting the stored port.
            int portHolder = ProjectDefaults.Instance.defaults.apiPort;
            portInput.Configure(
                (() => ProjectDefaults.Instance.defaults.apiPort),
                ((value) => { portHolder = value; portHolder = Mathf.RoundToInt(Mathf.Clamp(portHolder, 49152, 65535)); }),
                (() => null),
                ((commandState, value) => { }),
                null
            );
            portInput.OnFocusEnd += (() =>
            {
                // Live state is read before closing, because CloseServer changes ServerLive and
                // the restart decision needs the earlier value.
                bool isLive = APIManager.Instance.ServerLive;
                if (APIManager.Instance.ServerLive) APIManager.Instance.CloseServer();
                ProjectDefaults.Instance.defaults.apiPort = portHolder;
                if (isLive)
                {
                    APIManager.Instance.StartServer();
                    // StartServer can leave the server down, for example on a port that cannot be
                    // bound, so the toggle is turned back off to match.
                    if (!APIManager.Instance.ServerLive)
                    {
                        serverLiveToggle.SetState(false);
                    }
                }
            });
        }

        public void SetServerLive(bool live)
        {
            if (live)
            {
                // Starting can fail; ServerLive is checked afterwards rather than trusting the
                // toggle's requested state.
                APIManager.Instance.StartServer();
                if (!APIManager.Instance.ServerLive)
                {
                    serverLiveToggle.SetState(false);
                    return;
                }
            }
            else
            {
                APIManager.Instance.CloseServer();
            }
        }
    }

}
