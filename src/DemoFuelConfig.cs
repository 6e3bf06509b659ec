/*
 * Publishes a 1 to 10 multiplier through a static Instance that stays null until Start has run.
 */
using UnityEngine;
using Branevia.HorizonChase.NewUI.ViewModel;

public class DemoFuelConfig : MonoBehaviour 
{
    public static DemoFuelConfig Instance;

    [Range( 1, 10 )]
    public float DemoFuelMultiplier;

    void Start()
    {
        Instance = this;
    }
}
