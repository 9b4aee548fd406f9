using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Recolours the graphic on its object, keeping the graphic's own alpha.
/// </summary>
public class ColorModifier : MonoBehaviour
{
    public void SetColor(Color color)
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.color = new Color(color.r, color.g, color.b, graphic.color.a);
        }
    }
}
