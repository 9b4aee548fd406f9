/*
 * Keeps a list of port cells in step with the serial ports reported by SerialPortsUtility,
 * refreshing every half second while enabled. Each refresh destroys cells for ports that
 * disappeared and clones the hidden template for newly seen ports. Port indication begin and end
 * events are tracked, so a cell created while an indication runs starts showing it with the same
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class HardwareMenuPortsList : MonoBehaviour, IEventResponder
{
    public HardwareMenuPortCell portCellTemplate;
    /// <summary>
    /// One cell per port string; the keys decide which ports already have a cell.
    /// </summary>
    Dictionary<string, HardwareMenuPortCell> stringsToPortCells = new Dictionary<string, HardwareMenuPortCell>();

    const float portCellUpdateTickTime = 0.5f;

    Coroutine updatePortsListCoroutine;

    bool indicationInProgress = false;
    /// <summary>
    /// Kept after the end event, but only passed on while indicationInProgress is true.
    /// </summary>
    System.Action<string> indicationActionToPass = null;

    public void Awake()
    {
        // Registration here is paired with the unregistration in OnDestroy.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnEnable()
    {
        // A new polling coroutine is started on every enable; the stored handle is only stopped in
        // OnDestroy.
        updatePortsListCoroutine = StartCoroutine(UpdatePortsListCoroutine());
    }

    public void Configure()
    {
        portCellTemplate.gameObject.SetActive(false);
        UpdatePortsList();
    }

    private void OnDestroy()
    {
        if (updatePortsListCoroutine != null)
        {
            StopCoroutine(updatePortsListCoroutine);
            updatePortsListCoroutine = null;
        }
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_PortIndicationBegun eventBegin:
                indicationInProgress = true;
                indicationActionToPass = eventBegin.onIndication;
                break;
            case UIEvent_PortIndicationEnd eventEnd:
                indicationInProgress = false;
                break;
            default:
                break;
        }
    }

    private void UpdatePortsList()
    {
        // The template is active only while the refresh runs, so clones come out active, and it is
        // hidden again at the end.
        portCellTemplate.gameObject.SetActive(true);


        List<string> currentPorts = SerialPortsUtility.GetAllPossiblePorts();


        // Vanished ports are collected first because removing dictionary entries while enumerating
        // its Keys throws.
        List<string> waitingToDestroy = new List<string>();
        foreach (string portString in stringsToPortCells.Keys)
        {
            if (!currentPorts.Contains(portString))
            {
                waitingToDestroy.Add(portString);
            }
        }

        foreach (string destroy in waitingToDestroy)
        {
            Destroy(stringsToPortCells[destroy].gameObject);
            stringsToPortCells.Remove(destroy);
        }


        foreach (var currentPort in currentPorts)
        {
            if (!stringsToPortCells.ContainsKey(currentPort))
            {
                // Sibling index is the port's position in the current list; for example, a newly
                // seen third port gets index 2.
                createPortCell(currentPort, currentPorts.IndexOf(currentPort));
            }
        }



        portCellTemplate.gameObject.SetActive(false);
    }

    private void createPortCell(string portString, int index)
    {

        // Cloned under the template's parent, keeping its world position.
        HardwareMenuPortCell clone = Instantiate(portCellTemplate, portCellTemplate.transform.parent, true);
        clone.gameObject.transform.SetSiblingIndex(index);
        clone.Configure(portString);
        if (indicationInProgress)
        {
            // Cells created during an indication show it at once with the stored callback.
            clone.ShowIndication(indicationActionToPass);
        }

        stringsToPortCells.Add(portString, clone);
    }

    IEnumerator UpdatePortsListCoroutine()
    {
        // Runs until the coroutine is stopped, refreshing and then waiting portCellUpdateTickTime
        // seconds.
        while (true)
        {
            UpdatePortsList();
            yield return new WaitForSeconds(portCellUpdateTickTime);
        }
    }
}
