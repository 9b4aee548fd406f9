using System.Collections;
using System.Net;
using UnityEngine;
using UnityEngine.Events;
using JalveVio.Core.Events;
using static JalveVio.Bottango.UI.EventsDispatcherManager;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using static SerialCommsManager;
using BotTangoSerial;
using CielaSpike;
using System;


public class APIManager : MonoBehaviour, IEventResponder
{

    /// <summary>
    /// Set by StartServer and cleared on a failed start or by CloseServer; ServerLive and the
    /// request loop's exit test both read it.
    /// </summary>
    private HttpListener listener;
    /// <summary>
    /// Handle to the background coroutine from StartCoroutineAsync, kept so CloseServer can cancel
    /// it.
    /// </summary>
    Task listeningTask;

    private static APIManager _instance;
    /// <summary>
    /// Found in the scene on first access and cached; stays null if no APIManager exists.
    /// </summary>
    public static APIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<APIManager>();
            }
            return _instance;
        }
    }

    public bool ServerLive
    {
        get
        {
            return listener != null;
        }
    }

    /// <summary>
    /// Paths are matched exactly and case-sensitively against AbsolutePath, so the trailing slash
    /// is required: a request for /Stop without it falls to the 404 branch.
    /// </summary>
    private const string CAN_ANIMATE_REQUEST = "/CanAnimate/";
    private const string ANIMATIONS_REQUEST = "/Animations/";
    private const string SELECTED_ANIMATION_REQUEST = "/Animations/Selected/";
    private const string ANIMATION_STATE_REQUEST = "/PlaybackState/";
    private const string STOP_REQUEST = "/Stop/";


    // Start is called before the first frame update
    public void Start()
    {
        // Registering lets HandleEvent receive UIEvent_ClearForFileOpening and close the server.
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnDestroy()
    {
        // Unregistering (the false argument) is skipped when no event manager exists. CloseServer
        // runs either way, so the listener is stopped.
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
        CloseServer();
    }


    public void StartServer()
    {
        // A second call while running does nothing, so only one listener and one loop exist.
        if (listener != null)
            return;

        listener = new HttpListener();
        if (!System.Net.HttpListener.IsSupported)
        {
            Debug.LogError("Unable to create HTTP Server on this platform!");
        }

        // Both host names are bound on the configured port, so clients using either form match a
        // prefix.
        listener.Prefixes.Add(string.Format("http://localhost:{0}/", ProjectDefaults.Instance.defaults.apiPort));
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", ProjectDefaults.Instance.defaults.apiPort));

        // If Start throws, the user sees a modal with the exception type and message. Listener is
        // reset so that ServerLive reports false and a later StartServer can try again.
        try
        {
            listener.Start();
        }
        catch (Exception e)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Unable to start API Server",
    "Unable to start API Server." + e.GetType().ToString() + ": " + e.Message)));
            listener = null;
            return;
        }

        // The live event is sent only after Start succeeded, before any request is handled.
        EventsManager.Instance.SendEvent(new UIEvent_APIServerLiveChanged(true));

        // WaitForRequest begins on a background thread, so the blocking GetContext never stalls a
        // frame.
        this.StartCoroutineAsync(WaitForRequest(), out listeningTask);
    }

    public void CloseServer()
    {
        if (listener == null)
            return;
        
        // The order is cancel, then Stop. Stopping makes the blocked GetContext throw, and because
        // listener is nulled right after, the loop's exit test finds no listening listener and
        // ends.
        if (listeningTask != null)
        {
            listeningTask.Cancel();
        }

        if (listener != null)
        {
            listener.Stop();
        }

        listener = null;
        listeningTask = null;

        // Guarded like OnDestroy so that closing works without an event manager.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_APIServerLiveChanged(false));
        }
    }


    /// <summary>
    /// Handles one request per pass. The HTTP reply is written on the background thread inside
    /// ProcessRequest; only the returned action and the UI notification run on the Unity main
    /// thread.
    /// </summary>
    IEnumerator WaitForRequest()
    {
        bool keepGoing = true;
        while(keepGoing)
        {
            IAPIRequestAction requestAction = null;
            try
            {
                // GetContext blocks this background thread until a request arrives; once
                // CloseServer stops the listener it throws, and that ends this loop. A request
                // that fails while the listener still listens (one it has already refused itself)
                // is skipped.
                requestAction = ProcessRequest(listener.GetContext());
            }
            catch (Exception e)
            {
                // After CloseServer, listener is null or no longer listening, so this yields false
                // and the loop ends after one last pass. Any other failure leaves it true.
                keepGoing = listener is HttpListener current && current.IsListening;
            }
            //now back on the main thread, perform any actions that need to happen
            yield return Ninja.JumpToUnity;
            if (requestAction != null)
                requestAction.Excecute();

            // Sent on every pass, including one whose request failed and the final pass after
            // closing.
            EventsManager.Instance.SendEvent(new UIEvent_APIRequestRecieved());

            // Returns to the background thread before the next blocking GetContext.
            yield return Ninja.JumpBack;
            requestAction = null;
        }
        yield return null;
    }

    /// <summary>
    /// Routes by path and, for /PlaybackState/, by HTTP method. The handlers called here write
    /// their own responses. Only the stop handler and the PUT playback handler return an action for
    /// the main thread; the other branches return null.
    /// </summary>
    IAPIRequestAction ProcessRequest(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        switch (context.Request.Url.AbsolutePath)
        {
            case CAN_ANIMATE_REQUEST:
                HandleRequest_CanAnimate(context);
                break;
            case ANIMATIONS_REQUEST:
                HandleRequest_GetAnimations(context);
                break;
            case SELECTED_ANIMATION_REQUEST:
                HandleRequest_SelectedAnimation(context);
                break;
            case ANIMATION_STATE_REQUEST:
                if (request.HttpMethod == "GET")
                    HandleRequest_GetPlaybackState(context);
                else if (request.HttpMethod == "PUT")
                    return HandleRequest_ChangePlaybackState(context);
                break;
            case STOP_REQUEST:
                return HandleRequest_Stop(context);
            default:
                Debug.Log("unknown request " + context.Request.Url.AbsolutePath);
                // Unknown paths get an empty 404; closing the response sends it.
                context.Response.StatusCode = 404;
                context.Response.Close();
                break;
        }
        return null;
    }

    /// <summary>
    /// Reads the whole body in the request's declared encoding and parses it as a JSON object. Any
    /// failure, such as malformed JSON or an array at the root, is swallowed and yields null, which
    /// the caller turns into a 400.
    /// </summary>
    JObject GetRequestData(HttpListenerRequest request)
    {
        JObject retObj = null;

        try
        {
            System.IO.Stream body = request.InputStream;
            System.Text.Encoding encoding = request.ContentEncoding;
            System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding);
            string bodyString = reader.ReadToEnd();
            body.Close();
            reader.Close();

            retObj = JObject.Parse(bodyString);
        }
        catch { }
        return retObj;
    }

    /// <summary>
    /// Writes the JSON as UTF-8, or a zero-length body when responseData is null. It sets the
    /// length to the byte count and closes the stream, which completes the response. The optional
    /// description replaces the standard reason phrase and carries the 400 and 422 error texts.
    /// </summary>
    void SendResponse(HttpListenerContext context, JObject responseData, int statusCode, string statusDescription = null)
    {
        HttpListenerResponse response = context.Response;
        response.StatusCode = statusCode;

        if (statusDescription != null)
            response.StatusDescription = statusDescription;

        string responseString = string.Empty;
        if (responseData != null)
        {
            responseString = responseData.ToString();
        }

        // Construct a response.
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;
        Stream output = response.OutputStream;
        output.Write(buffer, 0, buffer.Length);
        // You must close the output stream.
        output.Close();
    }


    void HandleRequest_CanAnimate(HttpListenerContext context)
    {
        JObject responseObj = new JObject();
        // True only in Animate mode, the same condition the selected-animation and playback-state
        // handlers require.
        responseObj.Add("canAnimate", EventsDispatcherManager.Instance.GetCurrentMode() == Mode.Animate);

        SendResponse(context, responseObj, (int)HttpStatusCode.OK);
    }

    IAPIRequestAction HandleRequest_Stop(HttpListenerContext context)
    {
        // Replies 202 before the stop happens; the returned StopRequest runs later on the main
        // thread.
        SendResponse(context, null, (int)HttpStatusCode.Accepted);
        return new StopRequest();
    }

    void HandleRequest_GetAnimations(HttpListenerContext context)
    {
        JObject responseObj = new JObject();
        JArray animArray = new JArray();       
        // Names are listed in list order, so a name's array position is the index a PUT to
        // /PlaybackState/ can send as selectedAnimationIndex.
        foreach(BotAnimationClip animation in AnimationManager.Instance.animationClips)
        {
            animArray.Add(animation.name);

        }
        responseObj.Add("animations", animArray);

        SendResponse(context, responseObj, (int)HttpStatusCode.OK);
    }

    void HandleRequest_SelectedAnimation(HttpListenerContext context)
    {
        // Outside Animate mode this answers 422 with no body.
        if(EventsDispatcherManager.Instance.GetCurrentMode() != Mode.Animate)
        {
            SendResponse(context, null, 422, "Cannot return selected animation while not in animation mode");
            return;
        }

        JObject responseObj = new JObject();
        // IndexOf gives -1 if the selected clip is not in the list.
        responseObj.Add("selectedAnimationIndex", AnimationManager.Instance.animationClips.IndexOf(AnimationManager.Instance.selectedAnimationClip));
        responseObj.Add("selectedAnimationName", AnimationManager.Instance.selectedAnimationClip.name);

        SendResponse(context, responseObj, (int)HttpStatusCode.OK);
    }

    /// <summary>
    /// Builds a playback snapshot. It reports the clip index and name, the play flag, and the
    /// current time and duration in milliseconds, then one entry per listed effector with its
    /// driver and current target.
    /// </summary>
    void HandleRequest_GetPlaybackState(HttpListenerContext context)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() != Mode.Animate)
        {
            SendResponse(context, null, 422, "Cannot get animation state while not in animation mode");
            return;
        }

        JObject responseObj = new JObject();
        responseObj.Add("selectedAnimationIndex", AnimationManager.Instance.animationClips.IndexOf(AnimationManager.Instance.selectedAnimationClip));
        responseObj.Add("selectedAnimationName", AnimationManager.Instance.selectedAnimationClip.name);
        responseObj.Add("isPlaying", AnimationManager.Instance.animationPlayer.Playing);
        // Converts seconds to rounded milliseconds: 2.0004 s gives 2000.4, which rounds to 2000.
        responseObj.Add("playbackTimeInMS", Math.Round(AnimationManager.Instance.animationPlayer.GetCurrentPlaytime() * 1000));
        responseObj.Add("durationInMS", Math.Round(AnimationManager.Instance.selectedAnimationClip.DurationInSeconds * 1000));

        JArray effectorArray = new JArray();
        // Only EffectorPart parts are listed, and each asks SerialCommsManager for the controller
        // that drives it.
        foreach (Part part in PartDepot.Instance.GetAllParts())
        {
            if(part is EffectorPart)
            {
                JObject partObj = new JObject();
                partObj.Add("name", part.Name);
                partObj.Add("live", (part as EffectorPart).live);
                partObj.Add("identifier", (part as EffectorPart).GetSerialIdentifier());
                partObj.Add("driverName", SerialCommsManager.Instance.GetControllerForHardwareEffector(part as IHardwareEffector).Name);
                partObj.Add("driverLive", SerialCommsManager.Instance.GetControllerForHardwareEffector(part as IHardwareEffector).IsStarted);

                var driverTarget = (part as EffectorPart).GetAnimatableDriver().GetCurrentTarget();
                if (part is Motor)
                {
                    partObj.Add("movement", (driverTarget as MovementDriverTarget).targetMovement);
                    // Mathf.Lerp clamps movement to 0..1 and maps it onto the motor's signal
                    // range: with min 1000, max 2000 and movement 0.25, the signal is 1250.
                    partObj.Add("signal", Mathf.RoundToInt(Mathf.Lerp((part as Motor).GetMinSignal(), (part as Motor).GetMaxSignal(), (driverTarget as MovementDriverTarget).targetMovement)));
                }
                else if (part is CurvedEventCaster)
                {
                    partObj.Add("movement", (driverTarget as MovementDriverTarget).targetMovement);
                    // Curved event casters report the raw movement as their signal.
                    partObj.Add("signal", (driverTarget as MovementDriverTarget).targetMovement);
                }
                else if (part is OnOffEventCaster)
                {
                    // On/off targets report 1 when on and 0 when off in both fields.
                    partObj.Add("movement", ((driverTarget as OnOffDriverTarget).on ? 1 : 0));
                    partObj.Add("signal", ((driverTarget as OnOffDriverTarget).on ? 1 : 0));
                }
                effectorArray.Add(partObj);
            }
        }

        foreach(BotAudioEffector audioEffector in AudioManager.Instance.GetAllAudioEffectors())
        {
            // Audio effectors are listed only when set to play on hardware and a controller is
            // found for them.
            if(audioEffector.playOnHardware)
            {
                JObject audioObj = new JObject();
                audioObj.Add("name", audioEffector.GetName());
                audioObj.Add("live", (audioEffector.live));
                audioObj.Add("identifier", (audioEffector).GetSerialIdentifier());
                SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(audioEffector);
                if (controller != null)
                {
                    audioObj.Add("driverName", controller.Name);
                    audioObj.Add("driverLiver", controller.IsStarted);

                    var driverTarget = audioEffector.GetAnimatableDriver().GetCurrentTarget();
                    // A null target is reported with -1 in movement and signal and no playingAudio
                    // field.
                    if (driverTarget != null)
                    {
                        audioObj.Add("playingAudio", true);
                        var audioDriverTarget = driverTarget as AudioDriverTarget;
                        // A start time of zero or less writes 0, so the division below never runs
                        // with a zero divisor.
                        if (audioDriverTarget.timeFromStart <= 0)
                        {
                            audioObj.Add("movement", 0.0f);
                        }
                        else
                        {
                            audioObj.Add("movement", Math.Round((audioEffector.length / audioDriverTarget.timeFromStart) * 1000));
                        }
                        
                        audioObj.Add("signal", audioDriverTarget.timeFromStart);
                    }
                    else
                    {
                        audioObj.Add("movement", -1.0f);
                        audioObj.Add("signal", -1);
                    }
                    effectorArray.Add(audioObj);
                }
            }
        }

        responseObj.Add("effectors", effectorArray);

        SendResponse(context, responseObj, (int)HttpStatusCode.OK);

    }

    /// <summary>
    /// Validates the JSON body and turns it into an AnimationStateChangeRequest, for example from
    /// selectedAnimationIndex 1, isPlaying true and playbackTimeInMS 500. Each bad field answers
    /// 422 and returns null, so nothing changes. Only when every check passes is 202 sent and the
    /// instruction returned.
    /// </summary>
    IAPIRequestAction HandleRequest_ChangePlaybackState(HttpListenerContext context)
    {
        JObject requestData = null;
        // A request with no body, or with a body that is not a JSON object, gets 400.
        if (context.Request.HasEntityBody)
        {
            requestData = GetRequestData(context.Request);
        }

        if (requestData == null)
        {
            Debug.Log("missing request JSON " + context.Request.Url.AbsolutePath);
            SendResponse(context, null, 400, "Missing request data");
            return null;
        }

        JToken value = null;
        int? selectedAnimationIndex = null;
        // A value that cannot convert to int, such as the string "abc", answers 422.
        if(requestData.TryGetValue("selectedAnimationIndex", out value))
        {
            try { 
                selectedAnimationIndex = value.ToObject<int>();
            }
            catch
            {
                SendResponse(context, null, 422, "Animation index not given as an int");
                return null;
            }
        }

        JToken value2 = null;
        string selectedAnimationName = null;
        // The name is read only when no index was given, so the index wins if both are sent.
        if (selectedAnimationIndex == null && requestData.TryGetValue("selectedAnimationName", out value2))
        {
            try
            {
                selectedAnimationName = value2.ToObject<string>();
            }
            catch
            {
                SendResponse(context, null, 422, "Animation name not given as a string");
                return null;
            }
        }

        JToken value3 = null;
        bool? isPlaying = null;
        if (requestData.TryGetValue("isPlaying", out value3))
        {
            try
            {
                isPlaying = value3.ToObject<bool>();
            }
            catch
            {
                SendResponse(context, null, 422, "isPlaying not given as a bool");
                return null;
            }
        }

        JToken value4 = null;
        long? targetTime = null;
        if (requestData.TryGetValue("playbackTimeInMS", out value4))
        {
            try
            {
                targetTime = value4.ToObject<long>();
            }
            catch
            {
                SendResponse(context, null, 422, "playbackTimeInMS not given as a parsable number");
                return null;
            }
        }

        // At least one of the four fields must be present; an empty object gets 422.
        if(selectedAnimationIndex == null && selectedAnimationName == null && isPlaying == null && targetTime == null)
        {
            SendResponse(context, null, 422, "request has no relevant data.");
            return null;
        }
        AnimationStateChangeRequest instruction = new AnimationStateChangeRequest();

        if (selectedAnimationIndex != null)
        {
            // Valid indices run from 0 to Count-1: with 3 clips, both 3 and -1 are rejected.
            if (selectedAnimationIndex >= AnimationManager.Instance.animationClips.Count || selectedAnimationIndex < 0)
            {
                SendResponse(context, null, 422, "Invalid animation index.");
                return null;
            }
            instruction.targetClip = AnimationManager.Instance.animationClips[(int)selectedAnimationIndex];
        }
        else if (selectedAnimationName != null)
        {
            BotAnimationClip foundClip = null;
            // Every clip is scanned so that a second match is caught; duplicate names are rejected
            // rather than resolved to the first.
            foreach(BotAnimationClip clip in AnimationManager.Instance.animationClips)
            {
                if(clip.name == selectedAnimationName)
                {
                    if(foundClip != null)
                    {
                        SendResponse(context, null, 422, "More than one animation has that name. Use an index or change an animation's name.");
                        return null;
                    }
                    foundClip = clip; 
                }
            }
            if (foundClip == null)
            {
                SendResponse(context, null, 422, "No matching animation for that name");
                return null;
            }

            instruction.targetClip = foundClip;
        }
        // Times past the end are clamped to the duration of the requested clip, or of the
        // currently selected clip when none was requested. For a 4.5 s clip, 6000 ms becomes 4500.
        if (targetTime != null)
        {
            if(instruction.targetClip != null)
            {
                if (targetTime > (instruction.targetClip.DurationInSeconds * 1000))
                {
                    targetTime = (long)(instruction.targetClip.DurationInSeconds * 1000);
                }
            }
            else if (targetTime > (AnimationManager.Instance.selectedAnimationClip.DurationInSeconds * 1000))
            {
                targetTime = (long)(AnimationManager.Instance.selectedAnimationClip.DurationInSeconds * 1000);
            }
        }

        // Fields absent from the body stay null in the instruction.
        instruction.shouldPlay = isPlaying;
        instruction.targetTimeInMS = targetTime;
        //all checks passed, tell unity thread to do the switch
        SendResponse(context, null, 202);

        // The 202 means accepted, not applied: the instruction runs later, after WaitForRequest
        // jumps to the main thread.
        return instruction;
    }

    /// <summary>
    /// Closes the server on UIEvent_ClearForFileOpening and ignores every other event.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ClearForFileOpening)
        {
            CloseServer();
        }
    }
}
