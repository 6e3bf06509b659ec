// Stand-in for UnityEngine's Physics, RaycastHit and LayerMask (engine API): no physics scene; layers from a fixed name table.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
    }

    /// <summary>The game runs its own collision system; the engine's physics scene is empty, so rays hit nothing.</summary>
    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }

    public struct LayerMask
    {
        /// <summary>The project's layers: the engine's built-in ones (0-5) and the game's user layers (8+).</summary>
        static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "SelectCar1", "SelectCar2", "SelectCar3", "SelectCar4", "NewCar"
        };

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
    }
}
