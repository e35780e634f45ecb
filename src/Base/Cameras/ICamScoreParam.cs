/*
 * Interface that returns a float score for a given world position.
 */
using Base.Levels;
using UnityEngine;

namespace Base.Cameras
{
    public interface ICamScoreParam
    {
        float PositionScore(Vector3 position);
    }
}
