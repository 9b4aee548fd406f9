/*
 * Extends the RTG object transform gizmo so that dragging an IK chain's target also poses the
 * chain. On each move or rotate step the base class transforms the target first. SolveAndJog then
 * updates the chain's IK solver and compares each joint's solved movement with the current target
 * of that joint's driver. Joints that differ go into one instant, uncurved jog, and in Animate
 * mode the same targets are announced as eligible for keyframing.
 */
using System.Collections.Generic;
using RTG;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Moves or turns an IK chain's target while animating. After each drag step the chain's solver
/// runs against the moved target, and every joint whose solved movement changed is jogged and
/// offered for keyframing.
/// </summary>
public class IKTargetTransformGizmo : ObjectTransformGizmo
{
    public IKChain chain;

    protected override void MoveObject(GameObject gameObject, Vector3 moveVector)
    {
        base.MoveObject(gameObject, moveVector);
        // The base call runs first, so the solver sees the target where it was just moved to.
        SolveAndJog();
    }

    protected override void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
    {
        base.RotateObject(gameObject, rotation, rotationPivot);
        SolveAndJog();
    }

    private void SolveAndJog()
    {
        // A chain in any error state is not solved, but the drag still moves its target.
        if (chain == null || chain.cachedErrorState != IKChain.ErrorState.None)
        {
            return;
        }
        IKEquivilent ikEquivilent = IKManager.Instance.GetIKEquivilent(chain);
        if (ikEquivilent == null)
        {
            return;
        }

        ikEquivilent.UpdateSolver();

        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
        // Joints are visited from root to tip, so the jog list keeps that order.
        foreach (ArticulationJoint joint in chain.GetAllJointsFromRootToTip())
        {
            IKJointEquivilent jointEquivilent = ikEquivilent.GetJointEquivilentForJoint(joint);
            if (jointEquivilent == null)
            {
                continue;
            }
            float movement = jointEquivilent.GetTargetMovementForJoint();
            // Joints whose solved movement matches the current target within float tolerance are
            // skipped, so they are not jogged.
            if (!Mathf.Approximately(movement, (joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
            {
                targets.Add((joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(movement));
            }
        }

        // When no joint changed, neither the jog nor the keyframe event is sent.
        if (targets.Count == 0)
        {
            return;
        }

        Jogger.JogParams jogParams = new Jogger.JogParams(targets);
        jogParams.curved = false;
        jogParams.instant = true;
        Jogger.SendJog(jogParams);

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
        }
    }
}
