/*
 * Blocks player input for a configured time whenever the UI manager is about to change view state.
 * Awake makes the first instance a persistent singleton and subscribes BeforeViewStateChange. That
 * handler picks a delay in this order: an exact From/To entry, then an "ANY" entry for the
 * destination, then the optional global delay. It passes the delay to BlockDelayed, which disables
 * input. Update counts the delay down and calls UnblockInput once it runs out. A forced block sets
 * a shared flag that makes the handler, BlockInput and UnblockInput do nothing until
 * ForceUnlockInput clears it.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Branevia.UI.Base;

namespace Branevia.HorizonChase
{
    public class DisableInputStateBased : MonoBehaviour
    {
        public static DisableInputStateBased Instance { get; private set; }

        [Header("Debug")]
        public bool ShowTime;
        public bool ShowFrame;

        [Header("Debug - Overlay")]
        public GameObject Unlocked;
        public GameObject Locked;

        [Header("Configs")]
        public bool UseGlobalDelay;
        public float GlobalDelay;

        [Header("Transition List")]
        public List<TransitionDelay> DelayList = new List<TransitionDelay>();

        [Header("Status")]
        [ReadOnly]
        public float CurrentDelay;

        /// <summary>
        /// Static, so the blocked and forced states are shared by every instance rather than held
        /// per object.
        /// </summary>
        private static bool _isBlocked;
        private static bool _forcedBlock;
        private const string Any = "ANY";
        private Text _lockText;

        private void Awake()
        {
            // A second copy destroys itself before subscribing, so only the first instance reacts
            // to view changes. Its OnDestroy still runs the unsubscribe, which does nothing for a
            // handler that was never added.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // A disabled component still becomes the singleton and persists across loads, but it
            // never subscribes, so view changes do not block input through it.
            if (!enabled)
            {
                return;
            }
            
            UIManager.Instance.OnBeforeViewStateChange += BeforeViewStateChange;

            var inputLockText = GameObject.Find("InputLockText");

            if (inputLockText != null)
            {
                // The label object is hidden when ShowTime is off, but its Text is still kept, so
                // UpdateDebugLabel keeps writing to it.
                if (!ShowTime)
                {
                    inputLockText.SetActive(false);
                }

                _lockText = inputLockText.GetComponent<Text>();
            }
        }

        private void BeforeViewStateChange(string from, string to, int layer, object arg)
        {
            // Transitions reported on layer 5 never start a block.
            if (layer == 5)
            {
                return;
            }

            // While a forced block is active, view changes neither restart nor shorten the
            // countdown.
            if (_forcedBlock)
            {
                return;
            }
            
            // Names are matched exactly and case-sensitively. When several entries share the same
            // pair, the first one in list order wins.
            var tempList = DelayList.FindAll(x => x.From == from);
            var transitionDelay = tempList.Find(x => x.To == to);

            // Example: going from MENU to RACE, with no MENU entry but an ANY→RACE entry of 0.5,
            // that 0.5-second block is found here. The global delay applies only when neither kind
            // of entry matches.
            if (transitionDelay == null)
            {
                tempList = DelayList.FindAll(x => x.From == Any);
                transitionDelay = tempList.Find(x => x.To == to);

                if (transitionDelay != null)
                {
                    Log("Using <b>ANY</b> State Delay to: " + transitionDelay.To);
                    BlockDelayed(transitionDelay.Delay);
                }
            }

            if (transitionDelay != null)
            {
                Log("[DisableInputStateBased] " + from + " to: " + to + " Delay: " + transitionDelay.Delay);
                BlockDelayed(transitionDelay.Delay);
            }
            else if (UseGlobalDelay)
            {
                Log("[DisableInputStateBased] " + from + " to: " + to + " <b>GLOBAL</b> Delay: " + GlobalDelay);
                BlockDelayed(GlobalDelay);
            }
        }

        /// <summary>
        /// Overwrites any remaining countdown rather than adding to it, so a shorter later delay
        /// ends the lock sooner.
        /// </summary>
        public void BlockDelayed(float delay)
        {
            CurrentDelay = delay;
            BlockInput();
        }

        private void Update()
        {
            // Counts the delay down in seconds while blocked, and the first frame that finds none
            // left unblocks. A delay of 0 therefore keeps input off only until the next Update.
            if (CurrentDelay > 0 && _isBlocked)
            {
                // A near-zero time scale would make deltaTime almost 0 and freeze the countdown,
                // so unscaled time is used in that case.
                CurrentDelay -= 
                        Time.timeScale < 0.01f ? 
                            Time.unscaledDeltaTime : 
                            Time.deltaTime;

                if (_lockText != null)
                {
                    UpdateDebugLabel("LOCK: " + CurrentDelay);
                }
            }
            else if (_isBlocked)
            {
                // Also reached after ForceUnlockInput: input stays disabled until this next Update
                // releases it.
                UnblockInput();
                UpdateDebugLabel("LOCK: 0.0");
            }
        }

        private void UpdateDebugLabel(string label)
        {
            if (_lockText == null) 
            {
                return;
            }

            _lockText.text = label;
        }

        private void OnDestroy()
        {
            UIManager.Instance.OnBeforeViewStateChange -= BeforeViewStateChange;
        }

        /// <summary>
        /// Returns early during a forced block, so input is not disabled again and the overlay is
        /// not shown again.
        /// </summary>
        public void BlockInput()
        {
            if (_forcedBlock)
            {
                return;
            }

            _isBlocked = true;

            InputHandler.ToggleInput(false);

            if (!ShowFrame)
            {
                return;
            }

            ShowLockedOverlay();
        }

        /// <summary>
        /// Ignored while a forced block is active, so Update's calls cannot release a forced lock.
        /// </summary>
        public void UnblockInput()
        {
            if (_forcedBlock)
            {
                return;
            }

            _forcedBlock = false;

            CurrentDelay = 0;
            _isBlocked = false;
            
            InputHandler.ToggleInput(true);

            if (!ShowFrame)
            {
                return;
            }

            ShowUnlockedOverlay();
        }

        public void ForceBlockInput()
        {
            Log("[DisableInputStateBased] <b>Blocking Input</b> Forced");
            // BlockInput must run before the flag is set, because it returns early once
            // _forcedBlock is true. Afterwards _isBlocked stays true and every UnblockInput call
            // is ignored until the flag clears.
            BlockInput();
            _forcedBlock = true;
        }

        public void ForceUnlockInput()
        {
            Log("[DisableInputStateBased] <b>Unblocking Input</b> Forced");
            // Only clears the flag. Input stays disabled until Update finds _isBlocked with no
            // delay left and calls UnblockInput.
            _forcedBlock = false;
        }

        private void ShowLockedOverlay()
        {

        }

        private void ShowUnlockedOverlay()
        {

        }

        private void Log(string log)
        {
        }


        /// <summary>
        /// One configured transition: From and To are view state names matched exactly by the
        /// handler, and Delay is in seconds as counted by Update.
        /// </summary>
        [Serializable]
        public class TransitionDelay
        {
            public string From;
            public string To;
            public float Delay;
        }
    }
}
