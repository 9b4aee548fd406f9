/*
 * Main-thread action for the stop endpoint: calls SerialCommsManager.SetLive(false).
 */
using Newtonsoft.Json.Linq;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class StopRequest : IAPIRequestAction
{


    public void Excecute()
    {
        SerialCommsManager.Instance.SetLive(false);
    }
}
