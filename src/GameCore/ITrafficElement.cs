/*
 * Something moving along an ITraffic path, with progress, speed, an end callback and a Move step.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public interface ITrafficElement
    {
        Action OnEnd { get; set; }

        float Progress { get; set; }

        float Speed { get; set; }

        ITraffic Traffic { get; set; }

        Vector3 Move();
    }
}
