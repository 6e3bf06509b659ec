/*
 * Lights animated arrows on a globe between cups, depending on which cups the player has unlocked.
 * Each instance sits under a cup and lists the arrows leaving that cup, each with its target
 * object. The first instance to Start builds a shared dictionary from every cup in the parent
 * GlobeArrowData, mapping each target name to all arrows pointing at it. TurnOnArrows sets the
 * animator flag on outgoing arrows whose target cup is unlocked and on incoming arrows whose
 * owning cup is unlocked, and remembers them. TurnOffArrows clears that flag on them, and entering
 * either selection screen triggers it. OnDestroy resets the shared static state.
 */
using System.Collections.Generic;
using Branevia.DataStructures;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase
{
    public class GlobeArrowTargets : MonoBehaviour
    {
        [System.Serializable]
        public class Arrowtarget
        {
            public GameObject Arrow;
            public GameObject Target;
            public bool AlwaysOn;
        }

        /// <summary>
        /// Shared by all instances: only the first Start builds the dictionary, and OnDestroy
        /// resets the flag so the next Start rebuilds it.
        /// </summary>
        private static bool _initialized;
        private static string _animParamenter = "isVisible";
        private List<GameObject> _activeArrows = new List<GameObject>();
        private static List<GameObject> _alwaysOnArrows = 
                new List<GameObject>();

        /// <summary>
        /// Keyed by the target object's name; rebuilt on first Start and set to null in OnDestroy.
        /// </summary>
        public static Dictionary<string, List<GameObject>> ArrowPointsToDictionary = 
                new Dictionary<string, List<GameObject>>();

        public List<Arrowtarget> ArrowTargetList = new List<Arrowtarget>();

        private void OnDestroy()
        {
            _initialized = false;
            ArrowPointsToDictionary = null;
            _alwaysOnArrows.Clear();

            UIManager.Instance.OnAfterViewStateChange -= InstanceOnOnAfterViewStateChange;
        }

        private void Start ()
        {
            UIManager.Instance.OnAfterViewStateChange += InstanceOnOnAfterViewStateChange;

            for (var i = 0; i < ArrowTargetList.Count; i++)
            {
                var target = ArrowTargetList[i];
                if (target.AlwaysOn)
                {
                    _alwaysOnArrows.Add(target.Arrow);
                }
            }

            if (_initialized)
            {
                return;
            }

            _initialized = true;

            // Needs a GlobeArrowData on this object or an ancestor. Each cup listed there must
            // have a GlobeArrowTargets below it, including the cup holding this one.
            var globeArrowData = gameObject.GetComponentInParent<GlobeArrowData>();
            ArrowPointsToDictionary = new AutoDictionary<string, List<GameObject>>();

            for (var iCup = 0; iCup < globeArrowData.Cups.Count; iCup++)
            {
                var cup = globeArrowData.Cups[iCup];
                // GetComponentInChildren returns the first match, so only one GlobeArrowTargets
                // per cup is read.
                var globeArrowtargets = cup.GetComponentInChildren<GlobeArrowTargets>();

                for (var iArrowTarget = 0; iArrowTarget < globeArrowtargets.ArrowTargetList.Count; iArrowTarget++)
                {
                    var arrowTarget = globeArrowtargets.ArrowTargetList[iArrowTarget];

		            // Example: if cups A and C both hold arrows targeting B, both arrows end up in
		            // the list under key "B".
		            if ( !ArrowPointsToDictionary.ContainsKey(arrowTarget.Target.name) )
    		        {
		                ArrowPointsToDictionary.Add(
                                key: arrowTarget.Target.name,
                                value: new List<GameObject>());
    	            }

                    ArrowPointsToDictionary[arrowTarget.Target.name].Add(arrowTarget.Arrow);
                }
            }
        }

        private void InstanceOnOnAfterViewStateChange(
                string s, 
                string s1, 
                int arg3, 
                object arg4)
        {
            // s1 is the destination state; entering either selection screen hides the arrows lit
            // by the last TurnOn call.
            if (s1 == "MODE_SELECTION" || 
                    s1 == "PLAYERCOUNT_SELECTION")
            {
                TurnOffArrows();
            }
        }

        public void TurnOnArrows(com.branevia.retroracers.model.item.game.cup.Cup cup)
        {
            // In ExtraCampaign mode the rookie unlock checks are used instead.
            if (Data.StaticData.SelectedGameMode ==
                Branevia.HorizonChase.Model.Game.EGameMode.ExtraCampaign)
            {
                    TurnOnRookieArrows(cup);
                    return;
            }

            // Nothing is lit when the given cup itself is locked.
            if (!UserProfilePersistence.Instance.HasCupUnlocked(cup))
            {
                return;
            }

            // Replaces the tracked list without turning off arrows lit by an earlier call, so
            // TurnOffArrows only reaches arrows from the latest call.
            _activeArrows = new List<GameObject>();

            for (var i = 0; i < ArrowTargetList.Count; i++)
            {
                var target = ArrowTargetList[i];

                // Outgoing arrow: lit when the cup named by its target object is unlocked.
                if (UserProfilePersistence.Instance.
                        HasCupUnlocked(target.Target.name))
                {
                    target.Arrow.GetComponent<Animator>().SetBool(
                            _animParamenter, 
                            true);

                    _activeArrows.Add(target.Arrow);
                }
            }

            // Incoming arrows are looked up by this component's parent name, which has to match a
            // target name used when the dictionary was built.
            if (!ArrowPointsToDictionary.
                    ContainsKey(transform.parent.name))
            {
                return;
            }

            foreach (var arrow in ArrowPointsToDictionary[transform.parent.name])
            {
                // An incoming arrow is lit only when the cup named by the arrow's own parent is
                // unlocked.
                if (!UserProfilePersistence.Instance.
                        HasCupUnlocked(arrow.transform.parent.name))
                {
                    continue;
                }

                arrow.GetComponent<Animator>().SetBool(
                        _animParamenter, 
                        true);

                _activeArrows.Add(arrow);
            }
        }

        /// <summary>
        /// Same steps as TurnOnArrows, with every unlock check made through HasRookieCupUnlocked.
        /// </summary>
        public void TurnOnRookieArrows(com.branevia.retroracers.model.item.game.cup.Cup cup)
        {
            if (!UserProfilePersistence.Instance.HasRookieCupUnlocked(cup))
            {
                return;
            }

            _activeArrows = new List<GameObject>();

            for (var i = 0; i < ArrowTargetList.Count; i++)
            {
                var target = ArrowTargetList[i];

                if (UserProfilePersistence.Instance.
                        HasRookieCupUnlocked(target.Target.name))
                {
                    target.Arrow.GetComponent<Animator>().SetBool(
                            _animParamenter, 
                            true);

                    _activeArrows.Add(target.Arrow);
                }
            }

            if (!ArrowPointsToDictionary.
                    ContainsKey(transform.parent.name))
            {
                return;
            }

            foreach (var arrow in ArrowPointsToDictionary[transform.parent.name])
            {
                if (!UserProfilePersistence.Instance.
                        HasRookieCupUnlocked(arrow.transform.parent.name))
                {
                    continue;
                }

                arrow.GetComponent<Animator>().SetBool(
                        _animParamenter, 
                        true);

                _activeArrows.Add(arrow);
            }
        }

        /// <summary>
        /// Sets the flag false on the tracked arrows but keeps the list, so calling it again just
        /// repeats the same calls.
        /// </summary>
        public void TurnOffArrows()
        {
            for (int i = 0; i < _activeArrows.Count; i++)
            {
                _activeArrows[i].GetComponent<Animator>().SetBool(_animParamenter, false);
            }
        }
    }
}
