/*
 * Fills one ghost replay entry in a list from ReplayMetadata. It shows the formatted total time,
 * the user name, the rank text, a player picture and a car icon, and it resizes the name panel to
 * fit the rank. Pictures that are not ready yet are filled in by coroutines. SetData stops all
 * running coroutines on this component before starting new ones, so a slower load from an earlier
 * call cannot overwrite the current entry. EventSystem select, pointer-down and submit events go
 * to an Action and two UnityEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Utilities
{
    public class GhostSelectionButton : MonoBehaviour, ISelectHandler, IPointerDownHandler, ISubmitHandler
    {
        /// <summary>
        /// Run on selection through SafeCall; SetAction replaces it on each call.
        /// </summary>
        private Action _action;

        public UnityEvent OnMouseDown = new UnityEvent();
        public UnityEvent OnSubmit = new UnityEvent();

        public Text Time;
        public Text Name;
        public Text Position;
        public RawImage PlayerPicture;
        public RawImage CarPicture;
        public RectTransform NamePanel;
        public Image PlayerBg;
        public GameObject PlayerBgGlow;

        public List<Sprite> PlayerColorSprites = new List<Sprite>();

        public Text[] TimeComponents;

        /// <summary>
        /// The texture assigned to PlayerPicture in the scene, captured in Awake and shown whenever
        /// SetPicture receives null.
        /// </summary>
        private Texture _defaultPlayerPicture;

        private void Awake()
        {
            _defaultPlayerPicture = PlayerPicture.texture;
        }

        public void SetAction(Action action)
        {
            _action = action;
        }

        public void SetPicture(Texture playerPicture)
        {
            PlayerPicture.texture = playerPicture ?? _defaultPlayerPicture;
        }

        public void SetNewRecordGlow(bool value)
        {
            if(PlayerBgGlow != null)
            {
                PlayerBgGlow.SetActive(value);
            }
        }

        /// <summary>
        /// Shows the default picture, then checks each frame until the platform user's Picture is
        /// non-null and shows that; a null user leaves the current picture as it is.
        /// </summary>
        private IEnumerator WaitForPictureRoutine(IReplayPlatformUser user)
        {
            if (user == null)
            {
                yield break;
            }

            SetPicture(_defaultPlayerPicture);
            yield return new WaitUntil(() => user.Picture != null);
            SetPicture(user.Picture);
        }

        /// <summary>
        /// The car image stays hidden while loading, so an empty car id leaves it hidden; it is
        /// enabled only once the loader's texture is assigned, and the loader is yielded on only if
        /// it is not already loaded.
        /// </summary>
        private IEnumerator SetCarPictureRoutine(string carId)
        {
            CarPicture.enabled = false;

            if (string.IsNullOrEmpty(carId))
            {
                yield break;
            }

            var loadImage = ImageLoader.LoadCarIcon(carId);
            if (!loadImage.IsLoaded)
            {
                yield return loadImage;
            }

            CarPicture.texture = loadImage.Texture;
            CarPicture.enabled = true;
        }

        public void SetPlayerColor(Model.Game.EPlayerColor playerColor)
        {
            // The enum's integer value indexes PlayerColorSprites, so the list order must follow
            // the enum order.
            PlayerBg.sprite = PlayerColorSprites[(int)playerColor];
        }

        public void SetData(ReplayMetadata metadata, int position)
        {
            DecomposeTime(metadata.TotalTime);
            Name.text = metadata.UserName;
            if (Position != null)
            {
                // A position of zero or less shows "--".
                Position.text = position > 0 ? position.ToString() : "--";
            }

            // Stops picture and car loads started by an earlier SetData before starting the new
            // ones.
            StopAllCoroutines();
            if (metadata.LocalUser != null)
            {
                SetPicture(metadata.LocalUser.Picture);
            }
            else
            {
                StartCoroutine(WaitForPictureRoutine(metadata.PlatformUser));
            }

            if(CarPicture != null)
            {
                StartCoroutine(SetCarPictureRoutine(metadata.CarId));
            }

            // The name panel width follows the rank text length: "7" or "--" (length up to 2)
            // centres the rank and sets sizeDelta.x to -155; "123" left-aligns it and gives -186;
            // "1234" gives -215; five or more characters give -245.
            if (NamePanel == null || Position == null)
                return;

            var v = NamePanel.sizeDelta;
            var l = Position.text.Length;
            if (l <= 2)
            {
                Position.alignment = TextAnchor.MiddleCenter;
                v.x = -155f;
            }
            else
            {
                Position.alignment = TextAnchor.MiddleLeft;
                if (l == 3)
                    v.x = -186f;
                else if (l == 4)
                    v.x = -215f;
                else
                    v.x = -245f;
            }

            NamePanel.sizeDelta = v;
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            // Runs the action given to SetAction when the EventSystem selects this object.
            _action.SafeCall();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            OnMouseDown.Invoke();
        }

        void ISubmitHandler.OnSubmit(BaseEventData eventData)
        {
            OnSubmit.Invoke();
        }

        /// <summary>
        /// Splits seconds into minutes, seconds and hundredths; 83.5 s gives "01'", "23''" and
        /// "50". Only the Minutes component is used, so whole hours are not shown. Zero or negative
        /// times show dashes.
        /// </summary>
        private void DecomposeTime(float timeInSeconds)
        {
            var minutes = "--'";
            var seconds = "--''";
            var cents = "--";

            if (timeInSeconds > 0f)
            {
                var timespan = TimeSpan.FromSeconds(timeInSeconds);
                minutes = timespan.Minutes.ToString("D2") + "'";
                seconds = timespan.Seconds.ToString("D2") + "''";
                cents = (timespan.Milliseconds / 10).ToString("D2");
            }

            // The split display is used only when exactly three text fields are set; otherwise the
            // parts are joined into Time, e.g. "01'23''50".
            if (TimeComponents != null && TimeComponents.Length == 3)
            {
                TimeComponents[0].text = minutes;
                TimeComponents[1].text = seconds;
                TimeComponents[2].text = cents;
            }
            else
            {
                Time.text = minutes + seconds + cents;
            }
        }

        public void ToggleNavigation(bool active)
        {
            // Navigation is a struct, so it is copied, changed and assigned back. Explicit keeps
            // the links set on the Selectable; None takes this button out of keyboard and
            // controller navigation.
            var nav = GetComponent<Selectable>().navigation;
            nav.mode = active ? Navigation.Mode.Explicit : Navigation.Mode.None;
            GetComponent<Selectable>().navigation = nav;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ForceHighlight()
        {
            // Uses the first Animator on this object or its children and checks only layer 0.
            var mAnimator = GetComponentInChildren<Animator>();
            if(mAnimator == null)
            {
                return;
            }

            // we don't want to retrigger the animation when selecting us with keyboard
            if (!mAnimator.GetCurrentAnimatorStateInfo(0).IsName("Highlighted"))
            {
                mAnimator.SetTrigger("Highlighted");
            }
        }
    }
}
