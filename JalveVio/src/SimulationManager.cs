using System.Collections;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Holds the project's physics chains and runs their simulation over the selected clip. Each chain
/// node is one hinge (or slider) driven toward its animated offset by a spring-damper with the
/// node's configuration: stiffness, damping, a torque limit, mass and friction, kept inside the
/// joint's offset range. Every clip frame the divergence from the animation is captured for the
/// simulation view.
/// </summary>
public class SimulationManager : MonoBehaviour, IEventResponder
{
    private static SimulationManager _instance;

    public static SimulationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SimulationManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Clip frames simulated before the loop yields a frame and reports progress.
    /// </summary>
    private const int FRAMES_PER_UPDATE = 30;
    private const float MAX_STEP_SECONDS = 0.001f;

    private List<PhysicsChain> chains = new List<PhysicsChain>();
    private Dictionary<ArticulationJoint, PhysicsChainNodeView> nodeViews = new Dictionary<ArticulationJoint, PhysicsChainNodeView>();
    private Coroutine runningSimulation;

    public IEnumerable<PhysicsChain> PhysicsChains => chains;

    /// <summary>
    /// True when a clip is selected and some chain has at least one joint.
    /// </summary>
    public bool CouldSimulate
    {
        get
        {
            if (AnimationManager.Instance == null || AnimationManager.Instance.selectedAnimationClip == null)
            {
                return false;
            }
            foreach (PhysicsChain chain in chains)
            {
                if (chain.nodes.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool SimulationReady { get; private set; }

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    #region Chains

    /// <summary>
    /// Removes the chain and unlinks its structure and joints; the chain object keeps its root and
    /// nodes so RestoreChain can put it back.
    /// </summary>
    public void DeleteChain(PhysicsChain chain)
    {
        chains.Remove(chain);
        chain.root.rootStructure.associatedChainRoot = null;
        foreach (PhysicsChainNode node in chain.nodes)
        {
            node.nodeJoint.associatedNode = null;
        }
        ClearSim();
        SendChainPartsChanged(chain.root.rootStructure, chain.nodes);
    }

    public void RestoreChain(PhysicsChain chain)
    {
        if (!chains.Contains(chain))
        {
            chains.Add(chain);
        }
        chain.root.rootStructure.associatedChainRoot = chain.root;
        foreach (PhysicsChainNode node in chain.nodes)
        {
            node.nodeJoint.associatedNode = node;
        }
        ClearSim();
        EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainCreated(chain));
    }

    public void RemoveNodes(PhysicsChain chain, List<PhysicsChainNode> nodes)
    {
        chain.RemoveNodes(nodes);
        ClearSim();
        SendChainPartsChanged(null, nodes);
    }

    /// <summary>
    /// Puts nodes back into the chains they came from. A node returning to an Advanced chain
    /// without its own configuration gets the default one.
    /// </summary>
    public void RestoreNodes(List<PhysicsChainNode> nodes)
    {
        foreach (PhysicsChainNode node in nodes)
        {
            PhysicsChain chain = node.parentChain;
            if (!chain.nodes.Contains(node))
            {
                chain.nodes.Add(node);
            }
            node.nodeJoint.associatedNode = node;
            if (chain.configType == PhysicsChain.ConfigType.Advanced && node.configuration == null)
            {
                node.configuration = new PhysicsChainConfiguration();
                node.configuration.SetConfigForSimpleValue(2);
            }
        }
        ClearSim();
        SendChainPartsChanged(null, nodes);
    }

    private void SendChainPartsChanged(Part rootStructure, List<PhysicsChainNode> nodes)
    {
        if (rootStructure != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(rootStructure));
        }
        foreach (PhysicsChainNode node in nodes)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(node.nodeJoint));
        }
    }

    #endregion

    #region Simulation

    public PhysicsChainNodeView GetNodeViewForArticulationJoint(ArticulationJoint joint)
    {
        nodeViews.TryGetValue(joint, out PhysicsChainNodeView nodeView);
        return nodeView;
    }

    public void BeginSimulation()
    {
        if (!CouldSimulate)
        {
            return;
        }
        ClearSim();
        runningSimulation = StartCoroutine(Simulate(AnimationManager.Instance.selectedAnimationClip));
    }

    /// <summary>
    /// Stops a running simulation and drops its results. UIEvent_SimulationCleared is sent only
    /// when there was something to clear.
    /// </summary>
    public void ClearSim()
    {
        bool hadSimulation = SimulationReady || runningSimulation != null;
        if (runningSimulation != null)
        {
            StopCoroutine(runningSimulation);
            runningSimulation = null;
        }
        nodeViews = new Dictionary<ArticulationJoint, PhysicsChainNodeView>();
        SimulationReady = false;

        if (hadSimulation)
        {
            EventsManager.Instance.SendEvent(new UIEvent_SimulationCleared());
        }
    }

    private IEnumerator Simulate(BotAnimationClip clip)
    {
        EventsManager.Instance.SendEvent(new UIEvent_SimulationBegan());

        Dictionary<ArticulationJoint, PhysicsChainNodeView> views = new Dictionary<ArticulationJoint, PhysicsChainNodeView>();
        foreach (PhysicsChain chain in chains)
        {
            foreach (PhysicsChainNode node in chain.nodes)
            {
                views[node.nodeJoint] = new PhysicsChainNodeView(node, GetAnimatedOffset(clip, node.nodeJoint, 0f));
            }
        }

        int frameCount = Mathf.Max(1, clip.durationInFrames);
        float frameSeconds = 1f / Mathf.Max(1, clip.FPS);
        for (int frame = 0; frame < frameCount; frame++)
        {
            float time = frame * frameSeconds;
            foreach (PhysicsChainNodeView view in views.Values)
            {
                float animated = GetAnimatedOffset(clip, view.node.nodeJoint, time);
                if (frame > 0)
                {
                    Step(view, clip, time - frameSeconds, frameSeconds);
                }
                view.frameCaptures.Add(new PhysicsChainNodeView.FrameCapture
                {
                    simulatedOffset = view.offset,
                    animatedOffset = animated,
                    localOffset = Mathf.Abs(view.offset - animated)
                });
            }

            if ((frame + 1) % FRAMES_PER_UPDATE == 0 && frame + 1 < frameCount)
            {
                EventsManager.Instance.SendEvent(new UIEvent_SimulationUpdated((float)(frame + 1) / frameCount));
                yield return null;
            }
        }

        nodeViews = views;
        runningSimulation = null;
        SimulationReady = true;
        EventsManager.Instance.SendEvent(new UIEvent_SimulationUpdated(1f));
        EventsManager.Instance.SendEvent(new UIEvent_SimulationComplete());
    }

    /// <summary>
    /// Advances one node by the given seconds from startTime with semi-implicit Euler sub-steps
    /// small enough for the spring, each driven toward the animated offset at its own time.
    /// Rotation offsets are worked in radians so the torque limit acts in N·m.
    /// </summary>
    private void Step(PhysicsChainNodeView view, BotAnimationClip clip, float startTime, float seconds)
    {
        ArticulationJoint joint = view.node.nodeJoint;
        PhysicsChainConfiguration config = view.node.parentChain.GetConfigurationForNode(view.node);
        if (config == null)
        {
            view.offset = GetAnimatedOffset(clip, joint, startTime + seconds);
            view.velocity = 0f;
            return;
        }

        bool rotational = joint.axis == ArticulationJoint.AxisType.RotX || joint.axis == ArticulationJoint.AxisType.RotY || joint.axis == ArticulationJoint.AxisType.RotZ;
        float toPhysics = rotational ? Mathf.Deg2Rad : 1f;
        float min = Mathf.Min(joint.offsetMin, joint.offsetMax) * toPhysics;
        float max = Mathf.Max(joint.offsetMin, joint.offsetMax) * toPhysics;

        float mass = Mathf.Max(config.Mass, 0.01f);
        float x = view.offset * toPhysics;
        float v = view.velocity * toPhysics;

        float naturalFrequency = Mathf.Sqrt(config.Stiffness / mass);
        float maxStep = naturalFrequency > 0f ? Mathf.Min(MAX_STEP_SECONDS, 0.5f / naturalFrequency) : MAX_STEP_SECONDS;
        int steps = Mathf.Max(1, Mathf.CeilToInt(seconds / maxStep));
        float dt = seconds / steps;

        for (int i = 0; i < steps; i++)
        {
            float xTarget = GetAnimatedOffset(clip, joint, startTime + i * dt) * toPhysics;
            float drive = config.Stiffness * (xTarget - x) - config.Damping * v;
            drive = Mathf.Clamp(drive, -config.Torque, config.Torque);
            float acceleration = (drive - config.Friction * v) / mass;
            v += acceleration * dt;
            x += v * dt;

            if (x < min || x > max)
            {
                x = Mathf.Clamp(x, min, max);
                v = 0f;
            }
        }

        view.offset = x / toPhysics;
        view.velocity = v / toPhysics;
    }

    /// <summary>
    /// The joint's animated offset at a time: its own track, else its linked motor's track (the
    /// joint follows the motor's movement), else home.
    /// </summary>
    private float GetAnimatedOffset(BotAnimationClip clip, ArticulationJoint joint, float time)
    {
        float movement = joint.GetHomeMovement();

        BotAnimationTrack track = clip.GetAnimationTrackForAnimatable(joint);
        if (track == null && joint.motorLink != null)
        {
            track = clip.GetAnimationTrackForAnimatable(joint.motorLink.motor);
        }
        if (track != null && track.GetDriverTarget(time) is MovementDriverTarget target)
        {
            movement = target.targetMovement;
        }

        return Mathf.Lerp(joint.offsetMin, joint.offsetMax, movement);
    }

    #endregion

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_PhysicsChainCreated created:
                if (!chains.Contains(created.chain))
                {
                    chains.Add(created.chain);
                    ClearSim();
                }
                break;
            case UIEvent_ClearForFileOpening _:
                ClearSim();
                chains = new List<PhysicsChain>();
                break;
            case UIEvent_UndoStackChanged undoEvent:
                if (undoEvent.commandState != null && undoEvent.commandState.EffectsSaveState())
                {
                    ClearSim();
                }
                break;
            case UIEvent_BotAnimationClipSelected _:
            case UIEvent_AnimationKeyframesChanged _:
            case UIEvent_AnimationKeyframesAddedToTrack _:
            case UIEvent_AnimationKeyframesRemovedFromTrack _:
            case UIEvent_AnimationDurationChanged _:
                ClearSim();
                break;
        }
    }
}
