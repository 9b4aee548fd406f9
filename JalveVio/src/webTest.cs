/*
 * Runs a local HTTP server that answers a small JSON API about animations and playback with fixed
 * sample values. StartServer listens on port 59224 and hands a blocking accept loop to a
 * background task. Each request is routed by exact path to a handler that writes JSON through
 * SendResponseWithData or returns an error status. CloseServer cancels the task and stops the
 * listener, which makes the pending GetContext call fail and ends the loop. OnDestroy calls it so
 * the port is released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using Newtonsoft.Json.Linq;
using System.IO;
using CielaSpike;
using System;

public class webTest : MonoBehaviour
{
    HttpListener listener;

    Task listeningTask;

    /// <summary>
    /// Paths must match AbsolutePath exactly, trailing slash included, so "/CanAnimate" without the
    /// slash gets a 404.
    /// </summary>
    const string CAN_ANIMATE_REQUEST = "/CanAnimate/";
    const string ANIMATIONS_REQUEST = "/Animations/";
    const string SELECTED_ANIMATION_REQUEST = "/Animations/Selected/";
    const string ANIMATION_STATE_REQUEST = "/PlaybackState/";

    public void StartServer()
    {
        // A non-null listener marks the server as running, so repeated calls do nothing until
        // CloseServer clears it.
        if(listener!=null)
        {
            //already started
            return;
        }
        //press to serve

        listener = new HttpListener();
        // The support check only logs, and setup continues in both branches.
        if (!HttpListener.IsSupported)
        {
            Debug.Log("oh no");
        }
        else
        {
            Debug.Log("hooray");
        }

        // Both host forms are registered on port 59224, and requests arriving under any other host
        // do not match these prefixes.
        listener.Prefixes.Add("http://localhost:59224/");
        listener.Prefixes.Add("http://127.0.0.1:59224/");
        listener.Start();


        Debug.Log("server started");
        // WaitForRequest runs off the main thread. The task handle is kept so CloseServer can
        // cancel it and Update can check it for errors.
        this.StartCoroutineAsync(WaitForRequest(), out listeningTask);
    }

    public void CloseServer()
    {
        if(listeningTask!=null)
        {
            Debug.Log("cancel task");
            listeningTask.Cancel();
        }
        if (listener != null)
        {
            listener.Stop();
        }
        // Clearing both fields lets a later StartServer create a fresh listener and task.
        listener = null;
        listeningTask = null;
        Debug.Log("close server");
    }

    public void OnDestroy()
    {
        CloseServer();
    }

    void Update()
    {
        if(listeningTask!=null)
        {
            // A failed task is only logged and is not restarted.
            if(listeningTask.State == TaskState.Error)
            {
                Debug.Log(listeningTask.Exception);
            }
        }
    }

    IEnumerator WaitForRequest()
    {
        bool listenerRunning = true; //don't use listener to check running because it's coming from a different thread
        while (listenerRunning)
        {
            // GetContext blocks until a request arrives, and requests are served one at a time on
            // this thread. Any exception, whether from GetContext or from a handler, ends the loop
            // and stops serving.
            try
            {
                Debug.Log("[Async] waiting for request");
                ProcessRequest(listener.GetContext());
            }
            catch
            {
                listenerRunning = false;
            }
        }
        // The single yield comes after the loop exits, so the coroutine finishes as soon as
        // listening stops.
        yield return null;
    }



    private void ProcessRequest(HttpListenerContext context)
    {
        var request = context.Request;
        Debug.Log(request.HttpMethod);
        //funnel request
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
                {
                    // On this path only GET and PUT reach a handler. Other methods get no handler
                    // call.
                    if (request.HttpMethod == "GET")
                    {
                        HandleRequest_GetPlaybackState(context);
                    }
                    else if (request.HttpMethod == "PUT")
                    {
                        HandleRequest_ChangePlaybackState(context);
                    }
                    break;
                }
            default:
                Debug.Log("unknown request " + context.Request.Url.AbsolutePath);
                // Close sends the 404 with an empty body.
                context.Response.StatusCode = 404;
                context.Response.Close();
                break;
        }
    }

    #region request handling

    private JObject GetRequestData(HttpListenerRequest request)
    {
        // This stays null on any failure, such as an unreadable body or text that is not a JSON
        // object, because JObject.Parse throws for those. Callers treat null as missing data.
        JObject requestData = null;
        try
        {
            Stream bodyStream = request.InputStream;
            // The decoding uses the encoding the request declares.
            System.Text.Encoding encoding = request.ContentEncoding;
            StreamReader reader = new StreamReader(bodyStream, encoding);
            String jsonString = reader.ReadToEnd();

            bodyStream.Close();
            reader.Close();

            requestData = JObject.Parse(jsonString);
        }
        catch
        {

        }
        return requestData;
    }

    void SendResponseWithData(HttpListenerContext context, JObject responseData)
    {
        HttpListenerResponse response = context.Response;
        // JObject.ToString produces indented JSON.
        string responseString = responseData.ToString();
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;

        byte[] buffer = encoding.GetBytes(responseString);
        // The length is the UTF-8 byte count rather than the character count, so non-ASCII text is
        // sized correctly. It is set before any body bytes are written.
        response.ContentLength64 = buffer.Length;
        Stream output = response.OutputStream;
        // The status is set before the first write because the headers are sent with the body.
        response.StatusCode = (int)HttpStatusCode.OK; //set to ok
        output.Write(buffer, 0, buffer.Length);
        // Closing the output stream completes and sends the response.
        output.Close();
    }

    void HandleRequest_CanAnimate(HttpListenerContext context)
    {
        Debug.Log("Can animate request");
        JObject responseData = new JObject();
        // This always answers true.
        responseData.Add("canAnimate", true);
        SendResponseWithData(context, responseData);
    }

    void HandleRequest_GetAnimations(HttpListenerContext context)
    {
        Debug.Log("Animations request");

        JObject responseData = new JObject();
        JArray jArray = new JArray();
        // This is a fixed list. Index 1 used by the other handlers refers to "Boogie" here.
        jArray.Add("Dance");
        jArray.Add("Boogie");
        jArray.Add("Get Down");
        responseData.Add("animations", jArray);

        SendResponseWithData(context, responseData);
    }

    void HandleRequest_SelectedAnimation(HttpListenerContext context)
    {
        Debug.Log("Selected Animation request");

        JObject responseData = new JObject();
        responseData.Add("selectedAnimationIndex", 1);
        responseData.Add("selectedAnimationName", "Boogie");

        SendResponseWithData(context, responseData);
    }

    void HandleRequest_GetPlaybackState(HttpListenerContext context)
    {
        Debug.Log("Get Animation State request");
        JObject responseData = new JObject();
        responseData.Add("selectedAnimationIndex", 1);
        responseData.Add("selectedAnimationName", "Boogie");

        responseData.Add("isPlaying", false);
        // These are fixed sample values, in milliseconds as the key names state.
        responseData.Add("playbackTimeInMS", 1300);
        responseData.Add("durationInMS", 450300);
        responseData.Add("looping", false);
        SendResponseWithData(context, responseData);
    }

    void HandleRequest_ChangePlaybackState(HttpListenerContext context)
    {
        Debug.Log("Change Playback request");
        JObject requestData = null;
        // Without a body, requestData stays null and the request is rejected with 400.
        if (context.Request.HasEntityBody)
        {
            Debug.Log("getting request data");
            requestData = GetRequestData(context.Request);
        }
        //do we have post data?
        if (requestData == null)
        {
            Debug.Log("missing request JSON " + context.Request.Url.AbsolutePath);
            context.Response.StatusCode = 400;
            context.Response.Close();
            return;
        }

        // The response carries the fixed selection whatever requestData contains.
        JObject responseData = new JObject();
        responseData.Add("selectedAnimationIndex", 1);
        responseData.Add("selectedAnimationName", "Boogie");
        //send a response. ideally confirming the final values
        SendResponseWithData(context, responseData);
    }
    #endregion
}
