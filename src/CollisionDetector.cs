/*
 * Stores the owning car from Init and exposes trigger callbacks. OnTriggerEnter has an empty body,
 * so this component never raises them.
 */
using UnityEngine;
public class CollisionDetector : MonoBehaviour 
{
    public BaseCar Owner { get; private set; }

    public System.Action<Collidable, CollisionHitData.HitSide> onTriggerEnter;
    public System.Action<RaceCollectible> onTriggerEnterCollectible;

    public void Init(BaseCar owner)
    {
        Owner = owner;
    }

    void OnTriggerEnter(Collider other)
    {
    }
}
