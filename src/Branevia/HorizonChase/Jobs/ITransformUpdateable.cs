/*
 * Lets an object update its Transform from a worker through TransformAccess, given the frame's
 * delta time.
 */
using UnityEngine;
using UnityEngine.Jobs;

namespace Branevia.HorizonChase.Jobs
{
    public interface ITransformUpdateable
    {
        void WorkerTransformUpdate(float deltaTime, TransformAccess transformAccess);
        Transform Transform { get; }
    }
}
