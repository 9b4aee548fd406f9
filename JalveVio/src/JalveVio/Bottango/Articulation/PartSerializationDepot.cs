/*
 * Holds scene references assigned in the Unity Inspector, such as a model parent, a handle proxy,
 * a material, prefabs for each part model, a highlight profile and two layer indices. It has no
 * logic; other code reads these public fields.
 */
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class PartSerializationDepot : MonoBehaviour
    {
        [SerializeField] public GameObject modelParent;
        [SerializeField] public GameObject handleProxy;
        [SerializeField] public Material mat;
        [SerializeField] public GameObject servoModelPrefab;
        [SerializeField] public GameObject stepperModelPrefab;
        [SerializeField] public GameObject customMotorModelPrefab;
        [SerializeField] public GameObject jointModelPrefab;
        [SerializeField] public GameObject eventModelPrefab;
        [SerializeField] public GameObject poseBlendModelPrefab;
        [SerializeField] public GameObject ikTargetPrefab;
        [SerializeField] public GameObject targetPosePrefab;
        [SerializeField] public HighlightPlus.HighlightProfile highlightProfile;
        [SerializeField] public int normalLayer;
        [SerializeField] public int priorityLayer;
    }
}
