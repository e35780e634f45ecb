/*
 * Copies and compares Rigidbody and CharacterJoint settings between objects. CopyRigidBodyAndJoint
 * adds each component to the destination only when the destination lacks it, then fills it through
 * the Copy methods. It can also collect the source components it looked at. The Compare methods
 * check the copied properties one by one, but the joint comparison leaves out connectedBody.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
  public static class AddonUtil
  {
    public static bool ErrorOnDifferentRagdollSettings;

    /// <summary>
    /// Only settings are copied; velocity, position and mass centre are not transferred.
    /// </summary>
    public static void CopyRigidbody(Rigidbody source, Rigidbody destination)
    {
      destination.mass = source.mass;
      destination.drag = source.drag;
      destination.angularDrag = source.angularDrag;
      destination.useGravity = source.useGravity;
      destination.useGravity = source.useGravity;
      destination.isKinematic = source.isKinematic;
      destination.interpolation = source.interpolation;
      destination.collisionDetectionMode = source.collisionDetectionMode;
      destination.freezeRotation = source.freezeRotation;
    }

    /// <summary>
    /// Floats are compared exactly, so values that differ only by rounding count as different.
    /// </summary>
    public static bool CompareRigidbody(Rigidbody source, Rigidbody destination)
    {
      return destination.mass == source.mass && destination.drag == source.drag && destination.angularDrag == source.angularDrag && destination.useGravity == source.useGravity && destination.useGravity == source.useGravity && destination.isKinematic == source.isKinematic && destination.interpolation == source.interpolation && destination.collisionDetectionMode == source.collisionDetectionMode && destination.freezeRotation == source.freezeRotation;
    }

    /// <summary>
    /// connectedBody is copied as the same reference, so the destination joint links to the
    /// source's connected body, not to a counterpart under the destination.
    /// </summary>
    public static void CopyCharacterJoint(CharacterJoint source, CharacterJoint destination)
    {
      destination.connectedBody = source.connectedBody;
      destination.anchor = source.anchor;
      destination.axis = source.axis;
      destination.autoConfigureConnectedAnchor = source.autoConfigureConnectedAnchor;
      destination.connectedAnchor = source.connectedAnchor;
      destination.swingAxis = source.swingAxis;
      destination.twistLimitSpring = source.twistLimitSpring;
      destination.lowTwistLimit = source.lowTwistLimit;
      destination.highTwistLimit = source.highTwistLimit;
      destination.swingLimitSpring = source.swingLimitSpring;
      destination.swing1Limit = source.swing1Limit;
      destination.swing2Limit = source.swing2Limit;
      destination.enableProjection = source.enableProjection;
      destination.projectionDistance = source.projectionDistance;
      destination.projectionAngle = source.projectionAngle;
      destination.breakForce = source.breakForce;
      destination.breakTorque = source.breakTorque;
      destination.enableCollision = source.enableCollision;
      destination.enablePreprocessing = source.enablePreprocessing;
      destination.massScale = source.massScale;
      destination.connectedMassScale = source.connectedMassScale;
    }

    /// <summary>
    /// Limit and spring structs are compared with Equals and floats exactly, while vectors use
    /// Unity's == operator, which tolerates tiny differences.
    /// </summary>
    public static bool CompareCharacterJoint(CharacterJoint source, CharacterJoint destination)
    {
      if (destination.anchor == source.anchor && destination.axis == source.axis && destination.autoConfigureConnectedAnchor == source.autoConfigureConnectedAnchor && destination.connectedAnchor == source.connectedAnchor && destination.swingAxis == source.swingAxis && destination.twistLimitSpring.Equals(source.twistLimitSpring) && destination.lowTwistLimit.Equals(source.lowTwistLimit) && destination.highTwistLimit.Equals(source.highTwistLimit) && destination.swingLimitSpring.Equals(source.swingLimitSpring) && destination.swing1Limit.Equals(source.swing1Limit) && destination.swing2Limit.Equals(source.swing2Limit) && destination.enableProjection == source.enableProjection && destination.projectionDistance == source.projectionDistance && destination.projectionAngle == source.projectionAngle && destination.breakForce == source.breakForce && destination.breakTorque == source.breakTorque && destination.enableCollision == source.enableCollision && destination.enablePreprocessing == source.enablePreprocessing && destination.massScale == source.massScale)
        return destination.connectedMassScale == source.connectedMassScale;
      return false;
    }

    public static bool CopyRigidBodyAndJoint(
      GameObject source,
      GameObject destination,
      List<Component> sourceComponents = null)
    {
      Rigidbody sourceRigidbody = source.GetComponent<Rigidbody>();
      // A Rigidbody already on the destination is left as it is, and its settings are not
      // overwritten.
      if ((bool) (Object) sourceRigidbody && (Object) destination.GetComponent<Rigidbody>() == (Object) null)
        AddonUtil.CopyRigidbody(sourceRigidbody, destination.AddComponent<Rigidbody>());
      CharacterJoint sourceJoint = source.GetComponent<CharacterJoint>();
      if ((bool) (Object) sourceJoint)
      {
        // The same holds for the joint: a joint already on the destination keeps its own settings.
        if ((Object) destination.GetComponent<CharacterJoint>() == (Object) null)
          AddonUtil.CopyCharacterJoint(sourceJoint, destination.AddComponent<CharacterJoint>());
        // The source joint is reported even when nothing was copied into the destination, and it
        // is added to the list before the rigidbody.
        if (sourceComponents != null)
          sourceComponents.Add((Component) sourceJoint);
      }
      if ((bool) (Object) sourceRigidbody && sourceComponents != null)
        sourceComponents.Add((Component) sourceRigidbody);
      // Returns whether the source has a Rigidbody, whatever was copied; a source with only a
      // CharacterJoint returns false.
      return (bool) (Object) sourceRigidbody;
    }
  }
}
