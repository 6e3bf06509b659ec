/*
 * Resolves layer indices and single-bit masks for the SelectCar1 to SelectCar4, Default and
 * TransparentFX layers when the game loads, and exposes them through static members. The list
 * index i-1 holds the values for SelectCar i.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraLayers {
    /// <summary>
    /// Layers for players cars
    /// </summary>
    public static List<int> LayersList = new List<int>();
    /// <summary>
    /// Masks for players cars
    /// </summary>
    public static List<int> MaskList = new List<int>();

    public static int DefaultLayer { get; private set; }
    public static int DefaultMask { get; private set; }
    public static int TransparentFxLayer { get; private set; }
    public static int TransparentFxMask { get; private set; }
    /// <summary>
    /// This is the union of the two bits; layer 0 and layer 1 give 1 | 2 = 3.
    /// </summary>
    public static int DefaultAndTransparentMask { get { return DefaultMask | TransparentFxMask; } }

    [RuntimeInitializeOnLoadMethod]
    public static void Initialize()
    {
        // Clearing first keeps each list at exactly four entries if Initialize runs again.
        LayersList.Clear();
        MaskList.Clear();
        for (int i = 1; i <= 4; i++)
        {
            string layerName = "SelectCar" + i;
            int layerNumber = LayerMask.NameToLayer(layerName);
            // Layer 9 gives 1 << 9 = 512. A missing name returns -1, and because C# masks int
            // shift counts to five bits, that yields 1 << 31.
            int layerMask = 1 << layerNumber;
            LayersList.Add(layerNumber);
            MaskList.Add(layerMask);
        }

        DefaultLayer = LayerMask.NameToLayer("Default");
        DefaultMask = 1 << DefaultLayer;
        TransparentFxLayer = LayerMask.NameToLayer("TransparentFX");
        TransparentFxMask = 1 << TransparentFxLayer;
    }
}
