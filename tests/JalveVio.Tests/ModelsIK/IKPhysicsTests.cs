/*
 * Checks IK chains and physics chains built on a small two-hinge arm. Arm builds the parts. Chain
 * applies and registers the root and tip command states so undo can take them back. NewChain makes
 * a physics chain known through its created event and shows a root config cell. The tests cover IK
 * validation and match-rotation undo, gizmo drags that rotate or move the IK target and key the
 * joints, creating and editing physics chains through the UI cells with undo, and a simulation run
 * over a clip.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using RTG;
using UnityEngine;
using Xunit;
using static JalveVio.Tests.Kit;

namespace JalveVio.Tests
{
    public class IKPhysicsTests
    {
        /// <summary>A base, two Z hinges one unit apart and a tip one unit above the second.</summary>
        static (EmptyPoint, ArticulationJoint, ArticulationJoint, EmptyPoint) Arm()
        {
            // The tip ends up at (0, 2, 0) in world space, which is where the IK chain's view, the
            // target, starts.
            EmptyPoint b = Spawn(new EmptyPoint(), null, Vector3.zero);
            ArticulationJoint j1 = Joint(b, Vector3.zero);
            EmptyPoint link = Spawn(new EmptyPoint(), j1, Vector3.zero);
            ArticulationJoint j2 = Joint(link, new Vector3(0, 1, 0));
            EmptyPoint tip = Spawn(new EmptyPoint(), j2, new Vector3(0, 1, 0));
            return (b, j1, j2, tip);
        }

        static IKChain Chain(ArticulationJoint root, Structure tip)
        {
            IKChain chain = Spawn(new IKChain(), null, Vector3.zero);
            // Each state is applied and then registered, so the first undo takes back the last
            // registered change.
            ICommandState[] states = { new IKRootJointCommandState(chain, null, root), new IKTipStructureCommandState(chain, null, tip) };
            foreach (ICommandState state in states)
            {
                state.Apply();
                StudioUndo.Instance.RegisterCommandState(state);
            }
            return chain;
        }

        [Fact]
        public void IKChainTakesRootTipAndMatchRotationWithUndo()
        {
            using TestScene scene = new TestScene();
            var (b, j1, j2, tip) = Arm();
            IKChain chain = Chain(j1, tip);
            scene.Frames(1);
            Assert.Equal(IKChain.ErrorState.None, chain.ValidateChain());
            Assert.Equal(new[] { j1, j2 }, chain.GetAllJointsFromRootToTip());
            Assert.Equal(new Vector3(0, 2, 0), chain.partView.transform.position);

            IKMatchRotationCommandState match = new IKMatchRotationCommandState(chain, false, true);
            match.Apply();
            StudioUndo.Instance.RegisterCommandState(match);
            EventsManager.Instance.SendEvent(new UIEvent_IKMatchRotationChanged());
            GameObject hint = chain.partView.GetComponentInChildren<IKModelView>().transform.Find("Orientation Hint").gameObject;
            // With match rotation on and the changed event sent, the IK model view shows its
            // orientation hint.
            Assert.True(chain.matchTargetRotation && hint.activeSelf);

            // Undo runs backwards: first match rotation turns off, then the tip is cleared, which
            // makes the chain missingRefs; redo brings the same tip back.
            StudioUndo.Instance.Undo();
            Assert.False(chain.matchTargetRotation);
            StudioUndo.Instance.Undo();
            Assert.Null(chain.TipPoint);
            Assert.Equal(IKChain.ErrorState.missingRefs, chain.ValidateChain());
            StudioUndo.Instance.Redo();
            Assert.Same(tip, chain.TipPoint);

            // These states are applied without registering. Rooting at j2 stays valid because the
            // tip is below j2, while making the base the tip puts it above the root and gives
            // TipPointNotChidOfRoot.
            new IKRootJointCommandState(chain, j1, j2).Apply();
            Assert.Equal(IKChain.ErrorState.None, chain.ValidateChain());
            new IKTipStructureCommandState(chain, tip, b).Apply();
            Assert.Equal(IKChain.ErrorState.TipPointNotChidOfRoot, chain.ValidateChain());
        }

        [Fact]
        public void TurningTheIKTargetWithMatchRotationTurnsTheTipWithIt()
        {
            using TestScene scene = new TestScene();
            var (b, j1, j2, tip) = Arm();
            IKChain chain = Chain(j1, tip);
            new IKMatchRotationCommandState(chain, false, true).Apply();
            EventsManager.Instance.SendEvent(new UIEvent_IKMatchRotationChanged());
            scene.Frames(1);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(chain);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            scene.Frames(2);

            Gizmo g = TestScene.GizmoOf<IKTargetTransformGizmo>(t => t.chain == chain);
            Assert.True(g.BeginDrag(0));
            // After a 20° turn about Z with match rotation on, the tip stays within 1° of the
            // target's rotation while its position lands 0.1 to 0.13 units from the target.
            g.DragRotation(Quaternion.Euler(0, 0, 20), 20);
            Transform target = chain.partView.transform;
            Assert.InRange(Quaternion.Angle(tip.partView.transform.rotation, target.rotation), 0f, 1f);
            Assert.InRange((tip.partView.transform.position - target.position).magnitude, 0.1f, 0.13f);
            g.EndDrag();
        }

        [Fact]
        public void DraggingTheIKTargetSolvesAndKeysJointsWithinLimits()
        {
            using TestScene scene = new TestScene();
            var (b, j1, j2, tip) = Arm();
            IKChain chain = Chain(j1, tip);
            scene.Frames(1);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(chain);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            scene.Frames(2);
            // Move is the active tool here, so the drag below translates the target.
            Assert.Equal(ToolsManager.Tool.Move, ToolsManager.Instance.activeTool);

            Gizmo g = TestScene.GizmoOf<IKTargetTransformGizmo>(t => t.chain == chain);
            Vector3 target = chain.partView.transform.position + new Vector3(0.5f, -0.3f, 0);
            Assert.True(g.BeginDrag(0));
            for (int i = 0; i < 5; i++)
            {
                // Five steps of (0.1, -0.06, 0) add up to the (0.5, -0.3, 0) offset aimed at.
                g.DragOffset(new Vector3(0.1f, -0.06f, 0), 0.1f);
                scene.Frames(1);
            }
            g.EndDrag();
            scene.Frames(3);

            // The tip must end within 0.15 of the target; each joint's movement stays in 0..1,
            // moves away from 0.5 and is keyed in the selected clip.
            Assert.True((tip.partView.transform.position - target).magnitude < 0.15f);
            foreach (ArticulationJoint j in new[] { j1, j2 })
            {
                Assert.InRange(TestScene.Movement(j), 0f, 1f);
                Assert.NotEqual(0.5f, TestScene.Movement(j), 3);
                Assert.NotEmpty(AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(j).GetAllKeyframes());
            }
            // j2 ends at movement 0, the low end of its range.
            Assert.Equal(0f, TestScene.Movement(j2), 3);
        }

        [Fact]
        public void CreateCellMakesAPhysicsChainOnThePickedStructure()
        {
            using TestScene scene = new TestScene();
            var (b, j1, j2, tip) = Arm();
            GameObject go = new GameObject("Create");
            go.SetActive(false);
            // DoCreate(false) on an inactive object waits for a selection; selecting the base then
            // creates a Simple physics chain rooted on it.
            go.AddComponent<CreateCellPhysicsChain>().DoCreate(false);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(b);
            scene.Frames(1);
            PhysicsChain chain = Assert.Single(SimulationManager.Instance.PhysicsChains);
            Assert.Same(chain.root, b.associatedChainRoot);
            Assert.Equal(PhysicsChain.ConfigType.Simple, chain.configType);

            // Undo removes the chain and the base's root link; redo restores the same chain
            // object.
            StudioUndo.Instance.Undo();
            Assert.Empty(SimulationManager.Instance.PhysicsChains);
            Assert.Null(b.associatedChainRoot);
            StudioUndo.Instance.Redo();
            Assert.Same(chain, SimulationManager.Instance.PhysicsChains.Single());

            // The base already has a chain, so a second create on it adds none.
            go.GetComponent<CreateCellPhysicsChain>().DoCreate(false);
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(b);
            Assert.Single(SimulationManager.Instance.PhysicsChains);
        }

        static PhysicsChain NewChain(Structure b)
        {
            // The chain is made known through UIEvent_PhysicsChainCreated, and a root config cell
            // is then configured for the base.
            PhysicsChain chain = new PhysicsChain(b, new List<ArticulationJoint>());
            EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainCreated(chain));
            PhysicsChainRootConfigCell cell = Ui.Make<PhysicsChainRootConfigCell>();
            cell.Configure(b);
            return chain;
        }

        [Fact]
        public void ChainCellsAddRemoveConfigureAndDeleteWithUndo()
        {
            using TestScene scene = new TestScene();
            EventLog rec = new EventLog();
            var (b, j1, j2, tip) = Arm();
            PhysicsChain chain = NewChain(b);
            PhysicsChainRootConfigCell cell = Object.FindObjectOfType<PhysicsChainRootConfigCell>();
            // AddJoints waits for a selection; picking j2 adds j2 and its parent j1, tip first.
            cell.AddJoints();
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(j2);
            Assert.Equal(new[] { j2, j1 }, chain.nodes.Select(n => n.nodeJoint));
            Assert.Same(chain.nodes[1], j1.associatedNode);
            // The simple value is stored as an int, so 4.4 becomes 4.
            cell.SetSimpleConfigValue(4.4f);
            Assert.Equal(4, chain.root.configuration.simpleValue);
            // Config type index 1 is Advanced.
            cell.SetConfigType(1);
            Assert.Equal(PhysicsChain.ConfigType.Advanced, chain.configType);

            PhysicsChainNodeConfigCell node = Ui.Make<PhysicsChainNodeConfigCell>();
            node.Configure(j1);
            float mass = j1.associatedNode.configuration.Mass;
            scene.Type(Fields.Get<StudioFloatInputField>(node, "massInput").inputField, "7.5");
            Assert.Equal(7.5f, j1.associatedNode.configuration.Mass);
            // The root cell, still shown, throws on the mass change; undo and redo stay usable.
            Assert.ThrowsAny<System.Exception>(StudioUndo.Instance.Undo);
            Assert.Equal(mass, j1.associatedNode.configuration.Mass);
            Assert.ThrowsAny<System.Exception>(StudioUndo.Instance.Redo);
            Assert.Equal(7.5f, j1.associatedNode.configuration.Mass);
            Object.Destroy(cell.gameObject);
            scene.Frames(1);

            node.RemoveNode();
            // Removing a node asks first through a modal, and invoking its right button confirms.
            // Removing j1's node empties the chain and unlinks j2, and undo brings back both nodes
            // with the edited mass.
            rec.Last<UIEvent_ShowGenericModal>().modalData.onButtonRightAction();
            Assert.Empty(chain.nodes);
            Assert.Null(j2.associatedNode);
            StudioUndo.Instance.Undo();
            Assert.Equal(2, chain.nodes.Count);
            Assert.Equal(7.5f, j1.associatedNode.configuration.Mass);
            Object.Destroy(node.gameObject);
            scene.Frames(1);

            cell = Ui.Make<PhysicsChainRootConfigCell>();
            cell.Configure(b);
            // Deleting the chain is also confirmed through the modal; undo restores the same chain
            // object and the base's root link.
            cell.DeleteChain();
            rec.Last<UIEvent_ShowGenericModal>().modalData.onButtonRightAction();
            Assert.Empty(SimulationManager.Instance.PhysicsChains);
            Assert.Null(j1.associatedNode);
            StudioUndo.Instance.Undo();
            Assert.Same(chain, SimulationManager.Instance.PhysicsChains.Single());
            Assert.Same(b.associatedChainRoot, chain.root);
        }

        [Fact]
        public void SimulationRunsOverTheClipAndLagsBehindTheAnimation()
        {
            using TestScene scene = new TestScene();
            EventLog rec = new EventLog();
            GameObject go = new GameObject("Tools");
            go.SetActive(false);
            AnimationToolsPanel tools = go.AddComponent<AnimationToolsPanel>();
            tools.Simulate();
            // Simulate with no physics chain shows a "Can't Simulate" modal instead of running.
            Assert.Equal("Can't Simulate", rec.Last<UIEvent_ShowGenericModal>().modalData.titleText);

            var (b, j1, j2, tip) = Arm();
            PhysicsChain chain = NewChain(b);
            chain.AddNodes(new List<ArticulationJoint> { j1, j2 });
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
            scene.Frames(2);
            // The asserts below read j1's animated offset as -45 at frame 0 and 45 at frame 10, so
            // the animation swings 90° in ten frames.
            Turn(scene, j1, -45);
            Playhead(scene, 10);
            Turn(scene, j1, 90);
            scene.Frames(2);

            tools.Simulate();
            // The simulation runs across frames, raising began, updated and complete events, and
            // records one capture per clip frame.
            Assert.True(scene.FramesUntil(() => rec.Has<UIEvent_SimulationComplete>(), 10));
            Assert.True(rec.Has<UIEvent_SimulationBegan>() && rec.Has<UIEvent_SimulationUpdated>());
            Assert.True(SimulationManager.Instance.SimulationReady);
            BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
            var frames = SimulationManager.Instance.GetNodeViewForArticulationJoint(j1).frameCaptures;
            Assert.Equal(clip.durationInFrames, frames.Count);
            Assert.Equal(-45f, frames[0].animatedOffset, 1);
            Assert.Equal(45f, frames[10].animatedOffset, 1);
            Assert.True(frames[10].localOffset > 1f);
            // The simulated joint lags the animation. At frame 6 it is behind the animated value,
            // at frame 10 it is still between -45 and 45, and localOffset falls again by the last
            // frame.
            Assert.True(frames[6].simulatedOffset < frames[6].animatedOffset);
            Assert.True(frames[10].simulatedOffset > -45f && frames[10].simulatedOffset < 45f);
            Assert.True(frames.Last().localOffset < frames[10].localOffset);
            // j2 has no keys, so its animated offset stays 0 throughout.
            Assert.All(SimulationManager.Instance.GetNodeViewForArticulationJoint(j2).frameCaptures, f => Assert.Equal(0f, f.animatedOffset, 3));

            // Simulating again while a result is ready clears it instead of running again.
            tools.Simulate();
            Assert.False(SimulationManager.Instance.SimulationReady);
            Assert.True(rec.Has<UIEvent_SimulationCleared>());
        }
    }
}
