/*
 * Serializable pair of position and scale vectors whose negative-infinity defaults mark them
 * unset.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
    [Serializable]
    public class CharacterBuilderViewParameters
    {
        public bool IsEmpty()
        {
            // Setting either vector alone makes this false.
            return ObjectWorldPosition.Equals(Vector3.negativeInfinity) && ObjectScale.Equals(Vector3.negativeInfinity);
        }

        public Vector3 ObjectWorldPosition = Vector3.negativeInfinity;
        public Vector3 ObjectScale = Vector3.negativeInfinity;
    }
}
