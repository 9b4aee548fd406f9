/*
 * Holds one serial controller's settings and runtime state for SerialCommsManager. Newtonsoft.Json
 * serializes the fields without JsonIgnore: name, search settings, baud rate, launch flag,
 * effectors and last successful port. Status, pause and disable flags, driver version, error text
 * and last opened port exist only at runtime.
 */
using BotTangoSerial;
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;


public class SerialControllerMetaData
{
    public string Name = string.Empty;

    public bool UseExactPath;

    public string SearchQuery = string.Empty;
    public string SearchExactPath = string.Empty;
    public bool LiveOnLaunch;
    public int BaudRate;

    [JsonIgnore]
    public SerialControllerStatus Status { get; set; }
    [JsonIgnore]
    public bool Paused;
    [JsonIgnore]
    public bool Disabled;

    [JsonIgnore]
    public bool AcceptingCommands;


    public List<IHardwareEffector> Effectors = new List<IHardwareEffector>();

    [JsonIgnore]
    public string errorString = string.Empty;

    [JsonIgnore]
    public string DriverVersion = string.Empty;

    [JsonIgnore]
    public string LastOpenedPort = string.Empty;
    public string LastSuccessfulPort = string.Empty;

    /// <summary>
    /// Defaults for a new controller: query mode searching for "usbmodem" at 115200 baud, live on
    /// launch, status NoPort, and LastSuccessfulPort "None" until a handshake succeeds.
    /// </summary>
    public SerialControllerMetaData(string Name)
    {
        this.Name = Name;
        this.SearchExactPath = string.Empty;
        this.BaudRate = 115200;
        this.UseExactPath = false;
        this.SearchQuery = "usbmodem";
        this.LiveOnLaunch = true;
        this.Effectors = new List<IHardwareEffector>();
        this.Status = SerialControllerStatus.NoPort;
        this.Paused = false;
        this.Disabled = false;
        LastSuccessfulPort = "None";
    }

    /// <summary>
    /// Applies only the field initializers, so BaudRate is 0, the bools are false and Status holds
    /// the enum default unless set afterwards.
    /// </summary>
    public SerialControllerMetaData()
    {
    }

    /// <summary>
    /// Adds nothing if the effector is already listed.
    /// </summary>
    public void AddEffector(IHardwareEffector effector)
    {
        if(!Effectors.Contains(effector))
        {
            Effectors.Add(effector);
        }
    }

    public void RemoveEffector(IHardwareEffector effector)
    {
        if(Effectors.Contains(effector))
        {
            Effectors.Remove(effector);
        }
    }

    /// <summary>
    /// Drops part effectors no longer in PartDepot and audio effectors no longer known to
    /// AudioManager, logging a warning for each; other effector types are kept. Removals are
    /// collected first because changing the list inside its own foreach would throw.
    /// </summary>
    public void ValidateEffectors()
    {
        var effectorsToRemove = new List<IHardwareEffector>();
        foreach (var effector in Effectors)
        {
            if(effector is EffectorPart && !PartDepot.Instance.GetAllParts().Contains(effector as Part))
            {
                effectorsToRemove.Add(effector);
                Debug.LogWarning("invalid part effector found in controller meta data: " + (effector as Part).Name);
            }
            else if (effector is BotAudioEffector && !AudioManager.Instance.GetAllAudioEffectors().Contains(effector as BotAudioEffector))
            {
                effectorsToRemove.Add(effector);
                Debug.LogWarning("invalid audio effector found in controller meta data: " + (effector as BotAudioEffector).GetName());
            }
        }

        foreach (var effector in effectorsToRemove)
        {
            RemoveEffector(effector);
        }
    }
}
