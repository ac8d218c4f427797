/*
 * Path from a start to an end point, sampled by progress or stepped by speed.
 */
using UnityEngine;

namespace GameCore
{
    public interface ITraffic
    {
        Vector3 Start { get; set; }

        Vector3 End { get; set; }

        Vector3 GetNextPoint(float speed);

        Vector3 GetPoint(float progress);
    }
}
