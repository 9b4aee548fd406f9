/*
 * On each Space press, adds a HybridInverseKinematicsNode to ikParent set to point-align the chain
 * from root to tip toward target, with strict joint limits at full strength.
 */
using UnityEngine;

public class fk2Scratch : MonoBehaviour
{
    public GameObject root;
    public GameObject tip;
    public GameObject target;
    public GameObject ikParent;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Every press adds another component, and nothing here removes the ones added earlier.
            HybridInverseKinematicsNode hybridNode = ikParent.AddComponent<HybridInverseKinematicsNode>();
            hybridNode.mode = HybridInverseKinematicsNode.IKMode.PointAlign;
            hybridNode.jointLimitStrength = 1f;
            hybridNode.useStrictLimits = true;
            hybridNode.rootNode = root.transform;
            hybridNode.endNode = tip.transform;
            hybridNode.targetTransform = target.transform;
        }

    }
}
