using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds an icon for each kind of part and puts the right one on an image. A part gets the icon
/// of its own type, or else of its nearest base type, or else the default icon.
/// </summary>
public class SerializedIconProvider : MonoBehaviour
{
    [Serializable]
    public class PartIcon
    {
        /// <summary>
        /// The part class name, e.g. "Servo" or "ArticulationJoint".
        /// </summary>
        public string partType;
        public Sprite icon;
    }

    [SerializeField] private List<PartIcon> icons = new List<PartIcon>();
    [SerializeField] private Sprite defaultIcon;

    public void SetIcon(Image target, Part part)
    {
        for (Type type = part.GetType(); type != null; type = type.BaseType)
        {
            PartIcon partIcon = icons.Find(entry => entry.partType == type.Name);
            if (partIcon != null)
            {
                target.sprite = partIcon.icon;
                return;
            }
        }
        target.sprite = defaultIcon;
    }
}
