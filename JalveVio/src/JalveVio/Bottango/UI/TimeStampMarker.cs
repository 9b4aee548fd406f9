/*
 * Sets one ruler cell's layout width and, when a text component is assigned, its label.
 * TimeStampView calls both when it rebuilds the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
  public class TimeStampMarker : MonoBehaviour
  {
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private TextMeshProUGUI timeText;


    public void Configure(string time, float targetSize)
    {
      if(timeText != null) 
      { 
        timeText.text = time;
      }
      layoutElement.preferredWidth = targetSize;
    }

    public void UpdateSize(float targetSize)
    {
      layoutElement.preferredWidth = targetSize;
    }

  }
}
