/*
 * Serializable snapshot of a builder taken at a reference pose and bounds, so it can later be
 * replayed at another pose. RecordFromBuilder stores the def, pose and box; derived types
 * implement AddToBuilder to apply the data. The two helpers map the recorded pose onto the current
 * one, as a matrix for points or as a box.
 */
using System;
using Base.Serialization.General;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled {
  [Serializable]
  [SerializeType]
  public abstract class NodeGraphBuilderSceneData : NavMeshSceneData {
    [SerializeMember] public NodeGraphBuilderDef BuilderDef;
    [SerializeMember] public Vector3 ReferencePosition; // recorded
    [SerializeMember] public Quaternion ReferenceRotation; // recorded
    [SerializeMember] public AABB ReferenceAABB; // recorded

    public abstract void AddToBuilder(NodeGraphBuilder builder, Vector3 position, Quaternion rotation);

    public virtual void RecordFromBuilder(
        NodeGraphBuilder builder,
        Vector3 position,
        Quaternion rotation,
        AABB referenceAABB) {
      BuilderDef = builder.NodeGraphBuilderDef;
      ReferencePosition = position;
      ReferenceRotation = rotation;
      ReferenceAABB = referenceAABB;
    }

    /// <summary>
    /// Maps recorded space into the current space: the current pose times the inverse of the
    /// recorded pose, both at unit scale.
    /// </summary>
    protected Matrix4x4 GetRecordedToCurrentMatrix(Vector3 position, Quaternion rotation) {
      var recordedTransform = Matrix4x4.TRS(ReferencePosition, ReferenceRotation, Vector3.one);
      var currTransform = Matrix4x4.TRS(position, rotation, Vector3.one);
      // Example with identity rotations: reference position (1,0,0) and current position (3,0,0)
      // map the recorded point (1,0,0) to (3,0,0).
      return currTransform * recordedTransform.inverse;
    }

    /// <summary>
    /// Moves the reference box by the position difference, rotates it by the rotation relative to
    /// the recorded one, then builds a new box from it through Encapsulate and returns that box's
    /// AABB.
    /// </summary>
    public AABB GetTransformedAABB(Vector3 position, Quaternion rotation) {
      var box = new Box(ReferenceAABB, Quaternion.identity);
      var posOffset = position - ReferencePosition;
      var rotOffset = Quaternion.Inverse(ReferenceRotation) * rotation;
      box.AABB.Translate(posOffset);
      box.Rotation *= rotOffset;
      var newBox = Box.Empty();
      newBox.Encapsulate(box);
      return newBox.AABB;
    }
  }
}
