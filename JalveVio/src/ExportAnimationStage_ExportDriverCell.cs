/*
 * A list row that shows a driver's name and its generated code size, both as the strings it is
 * given.
 */
using TMPro;
using UnityEngine;

public class ExportAnimationStage_ExportDriverCell : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI driverName;
    [SerializeField] private TextMeshProUGUI memSize;

    public void Configure(string driverName, string size)
    {
        this.driverName.text = driverName;
        this.memSize.text = size;
    }
}
