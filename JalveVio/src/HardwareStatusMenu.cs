/*
 * Lists one driver cell per serial controller, cloned from a hidden template. Configure hides the
 * template and configures the master and API access submenus. Rebuild discards the cells from the
 * previous build and clones a fresh one for each controller from SerialCommsManager.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class HardwareStatusMenu : MonoBehaviour
{
    [SerializeField] HardwareMenuMaster masterMenu;
    [SerializeField] HardwareStatusMenuDriverCell driverTemplate;
    [SerializeField] APIAcessMenu apiAccessMenu;

    /// <summary>
    /// Holds exactly the cells from the last Rebuild, so Clear can destroy them.
    /// </summary>
    List<GameObject> spawnedCells = new List<GameObject>();

    public void Configure()
    {
        driverTemplate.gameObject.SetActive(false);
        masterMenu.Configure();
        apiAccessMenu.Configure();
    }

    public void Rebuild()
    {
        Clear();
        // The template is active while cloning so the clones are active, then hidden again.
        driverTemplate.gameObject.SetActive(true);
        foreach (BotTangoSerial.SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            GameObject clone = Instantiate(driverTemplate.gameObject, driverTemplate.transform.parent);
            clone.GetComponent<HardwareStatusMenuDriverCell>().Configure(controller);
            spawnedCells.Add(clone);
        }
        driverTemplate.gameObject.SetActive(false);
    }

    private void Clear()
    {
        foreach (GameObject cell in spawnedCells)
        {
            Destroy(cell);
        }
        // Destroy only schedules removal, so the list is replaced rather than reused.
        spawnedCells = new List<GameObject>();
    }
}
