/*
 * Holds globe flags shared by the cup and city selectors: InsideCup, HasCitySelected, and Alive.
 * Alive turns true one second after each enable and false on disable. Awake keeps a single static
 * Instance, destroying the earlier instance's component, not its GameObject.
 */
using System.Collections;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;

namespace Branevia.HorizonChase.PlanetMap
{
    public class GlobeState : MonoBehaviour
    {
        public static GlobeState Instance;

        public CupSelectorController CupController;
        public CitySelectorController CityController;

        public Animator WorldAnimator;

        public bool Alive { get; private set; }
        public bool InsideCup;
        public bool HasCitySelected;

        void Awake()
        {
            if (Instance != null)
            {
                Debug.Log("[Globe State] A previously created State was deleted");
                Destroy(Instance);
            }
            Instance = this;
        }

        void OnEnable()
        {
            StartCoroutine(InternalEnable());
        }

        IEnumerator InternalEnable()
        {
            // Alive lags each enable by a full second.
            yield return new WaitForSeconds(1f);
            Alive = true;
        }

        void OnDisable()
        {
            Alive = false;
        }

        public void ResetState()
        {

            InsideCup = false;
            HasCitySelected = false;
        }
    }
}
