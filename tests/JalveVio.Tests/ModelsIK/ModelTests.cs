/*
 * Exercises custom model import and editing end to end in a TestScene. Each test imports the
 * shared two-object OBJ through Kit.Import, drives managers and UI components, and then checks the
 * events recorded in an EventLog and the parts held in PartDepot. Most steps are followed by
 * scene.Frames, because spawning, mode changes and modal handling are only observed after a frame
 * has run. The tests cover import and its error paths, creating parts from a cell with undo,
 * solo-mode edits (pivot, scale, joint conversion, hiding, collapsing), and relinking, refreshing
 * and removing media from a media cell.
 */
using System.Collections.Generic;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;
using static JalveVio.Tests.Kit;

namespace JalveVio.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ImportObjAddsMediaAndBadFilesReachTheErrorPath()
        {
            using TestScene scene = new TestScene();
            EventLog rec = new EventLog();
            // Import returns the media whose path matches the written file, or null when the load
            // added none. The default text gives a root named after the file, with child objects
            // Base and Arm.
            CustomModelMedia media = Import(scene, rec, "arm.obj");
            Assert.True(rec.Has<UIEvent_CustomModelLoadBegan>() && rec.Has<UIEvent_CustomModelMediaAdded>());
            Assert.True(media.initialized);
            Assert.Equal("arm.obj", media.modelRootPath.GetName());
            Assert.Equal(1f, media.scaleFactor, 3);
            Assert.True(CustomModelManager.Instance.MediaIsValid(media.mediaPath).isValid);

            // This OBJ is malformed: its vertex line has two coordinates and its face names
            // vertices that do not exist. Import returns null, and the last generic modal carries
            // the error title.
            Assert.Null(Import(scene, rec, "broken.obj", "v 1 2\nf 1 2 3\n"));
            Assert.Equal("Error adding model", rec.Last<UIEvent_ShowGenericModal>().modalData.titleText);
            // Import clears the log before each load, so this checks only the failed load and not
            // the earlier successful one.
            Assert.False(rec.Has<UIEvent_CustomModelMediaAdded>());

            // An .stl file whose content stops after its opening keyword also ends at the error
            // modal.
            Assert.Null(Import(scene, rec, "model.stl", "solid"));
            Assert.Equal("Error adding model", rec.Last<UIEvent_ShowGenericModal>().modalData.titleText);
            // Re-importing the same path is refused under a separate modal title. The return value
            // is not checked, because the earlier media still matches this path.
            Import(scene, rec, "arm.obj");
            Assert.Equal("Model Already Exists", rec.Last<UIEvent_ShowGenericModal>().modalData.titleText);

            Assert.NotNull(Import(scene, rec, "second.obj"));
            // The malformed and STL imports add nothing, so only arm.obj and second.obj are
            // counted.
            Assert.Equal(2, CustomModelManager.Instance.customModelMedias.Count);
        }

        [Fact]
        public void CreateCellSpawnsOnePartPerModelNodeAsOneUndoStep()
        {
            using TestScene scene = new TestScene();
            EventLog rec = new EventLog();
            CustomModelMedia media = Import(scene, rec, "arm.obj");
            // The component goes onto an inactive GameObject, so Unity does not run its Awake or
            // OnEnable before DoCreate is called.
            GameObject go = new GameObject("Create");
            go.SetActive(false);
            go.AddComponent<CreateCellCustomModel>().DoCreate(false);
            // DoCreate spawns nothing itself; it raises a media-select modal. The test then plays
            // the user's choice by calling the modal's onSelect with the imported path.
            UIEvent_ShowMediaSelectModal modal = rec.Last<UIEvent_ShowMediaSelectModal>();
            Assert.Same(CustomModelManager.Instance, modal.mediaProvider);
            modal.onSelect(media.mediaPath);
            scene.Frames(1);
            Assert.True(rec.Has<UIEvent_HideMediaSelectModal>());

            List<CustomModel> parts = PartDepot.Instance.GetParts<CustomModel>();
            // There is one part per model node, in order: the root named after the file, then
            // Base, then Arm. Arm (parts[2]) has the root as its parent and a view with a loaded
            // mesh.
            Assert.Equal(new[] { "arm.obj", "Base", "Arm" }, parts.ConvertAll(p => p.Name).ToArray());
            Assert.Same(parts[0], PartDepot.Instance.GetPartParent(parts[2]));
            Assert.True(parts[0].isRoot);
            Assert.False(((CustomModelView)parts[2].partView).IsEmpty());
            Assert.Same(parts[0], StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected());

            // A single Undo removes all three parts, which shows the spawn was recorded as one
            // undo step.
            StudioUndo.Instance.Undo();
            scene.Frames(1);
            Assert.Empty(PartDepot.Instance.GetParts<CustomModel>());
        }

        [Fact]
        public void SoloEditsMovePivotsScaleSplitCollapseAndHide()
        {
            using TestScene scene = new TestScene();
            EventLog rec = new EventLog();
            CustomModelMedia media = Import(scene, rec, "arm.obj");
            // Parts are spawned straight from the manager rather than through the create cell, so
            // the test starts with three parts.
            CustomModelManager.Instance.SpawnPartsForMediaPath(media.mediaPath);
            scene.Frames(1);
            CustomModel arm = PartDepot.Instance.GetParts<CustomModel>().Find(p => p.Name == "Arm");
            CustomModelView view = (CustomModelView)arm.partView;
            // The mesh's world position before any pivot change is kept, to show later that moving
            // the pivot leaves the mesh where it was.
            Vector3 meshBefore = view.GetHolderForSpawnedModel().associatedGameobject.transform.position;

            // With this media marked as soloed, ModelSolo mode hides the spawned parts. The Undo
            // that follows is expected to leave all three parts in the depot.
            CustomModelManager.Instance.soloedModel = media;
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.ModelSolo);
            scene.Frames(1);
            Assert.False(arm.partView.gameObject.activeInHierarchy);
            StudioUndo.Instance.Undo();
            Assert.Equal(3, PartDepot.Instance.GetParts<CustomModel>().Count);

            // Moves the Arm pivot to (0, 2, 0) with a 90 degree turn about Z. After the event and
            // a frame, the part sits at the pivot while its mesh holder stays within 1e-4 of its
            // old world position.
            media.SetPivotOffsetForPoint(arm.ModelInternalPath, new Vector3(0, 2, 0), Quaternion.Euler(0, 0, 90));
            EventsManager.Instance.SendEvent(new UIEvent_ModelPivotChanged(arm));
            scene.Frames(1);
            Assert.Equal(new Vector3(0, 2, 0), arm.partView.transform.position);
            Assert.True((view.GetHolderForSpawnedModel().associatedGameobject.transform.position - meshBefore).magnitude < 1e-4f);

            // Starting from the imported scale of 1, a factor of 2 gives a current scale of 2.
            view.ScaleModelByFactor(2f);
            Assert.Equal(2f, view.GetCurrentModelScale(), 3);

            ModelInternalPath root = media.modelRootPath;
            ModelInternalPath basePath = PartDepot.Instance.GetParts<CustomModel>().Find(p => p.Name == "Base").ModelInternalPath;
            // Marks Arm for conversion into a joint and Base as hidden. These take effect on the
            // next spawn, after Configure mode has made the parts visible again.
            media.AddConversion(new CustomModelMedia.JointConversionPoint { path = arm.ModelInternalPath });
            media.AddHiddenPoint(basePath);
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
            scene.Frames(1);
            Assert.True(arm.partView.gameObject.activeInHierarchy);

            // Respawning adds one joint at the Arm pivot, named after the converted node, and
            // raises the CustomModel count from 3 to 5.
            CustomModelManager.Instance.SpawnPartsForMediaPath(media.mediaPath);
            scene.Frames(1);
            ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
            Assert.Equal("Joint Arm", joint.Name);
            Assert.Equal(new Vector3(0, 2, 0), joint.partView.transform.position);
            Assert.Equal(5, PartDepot.Instance.GetParts<CustomModel>().Count);

            // Collapsing the root makes the next spawn add one more part at index 5. That part is
            // flagged as a collapse point and holds a single MeshRenderer for the whole model.
            media.AddCollapse(root);
            CustomModelManager.Instance.SpawnPartsForMediaPath(media.mediaPath);
            scene.Frames(1);
            CustomModel whole = PartDepot.Instance.GetParts<CustomModel>()[5];
            Assert.True(whole.isCollapsePoint);
            Assert.Equal(6, PartDepot.Instance.GetParts<CustomModel>().Count);
            Assert.Single(whole.partView.GetComponentsInChildren<MeshRenderer>());
        }

        [Fact]
        public void MediaCellRelinksRefreshesAndRemovesTheModel()
        {
            using TestScene scene = new TestScene();
            EventLog rec = new EventLog();
            CustomModelMedia media = Import(scene, rec, "arm.obj");
            CustomModelManager.Instance.SpawnPartsForMediaPath(media.mediaPath);
            scene.Frames(1);
            // The cell is configured for the imported media, with the manager as its provider, and
            // accepts only fbx and obj extensions.
            MediaSubcell cell = Ui.Make<MediaSubcell>();
            cell.Configure(media.mediaPath, CustomModelManager.Instance, null);
            cell.SetValidExtensions(new[] { "fbx", "obj" });

            // A copy of the model is written to a new file and queued as the next dialog answer
            // before the path-change click.
            string moved = scene.PathTo("moved.obj");
            File.WriteAllText(moved, Obj);
            TestScene.Answer(moved);
            cell.HandlePathChangeClick();
            // The path change arrives as an event within five frames, and the test passes that new
            // path back into the cell to apply it.
            Assert.True(scene.FramesUntil(() => rec.Has<UIEvent_MediaPathChanged>(), 5));
            cell.UpdatePath(rec.Last<UIEvent_MediaPathChanged>().newPath);
            // Relinking updates the media path, renames the root after the new file and repoints
            // the existing parts, whose views keep their mesh.
            Assert.Equal(moved, media.mediaPath.GetPath(true));
            Assert.Equal("moved.obj", media.modelRootPath.GetName());
            CustomModel arm = PartDepot.Instance.GetParts<CustomModel>().Find(p => p.Name == "Arm");
            Assert.Equal(moved, arm.mediaPath.GetPath(true));
            Assert.False(((CustomModelView)arm.partView).IsEmpty());

            // The log is cleared so that the refresh's own path-changed event is the one awaited.
            rec.events.Clear();
            cell.HandleRefresh();
            Assert.True(scene.FramesUntil(() => rec.Has<UIEvent_MediaPathChanged>(), 5));
            Assert.False(((CustomModelView)arm.partView).IsEmpty());

            // Delete first asks for confirmation. The media stays until the modal's right button
            // action runs; after that it is removed and the remaining part view reports a lost
            // model connection.
            cell.HandleDelete();
            Assert.Single(CustomModelManager.Instance.customModelMedias);
            rec.Last<UIEvent_ShowGenericModal>().modalData.onButtonRightAction();
            scene.Frames(1);
            Assert.Empty(CustomModelManager.Instance.customModelMedias);
            Assert.True(rec.Has<UIEvent_CustomModelMediaRemoved>());
            Assert.True(((CustomModelView)arm.partView).modelConnectionLost);
        }
    }
}
