using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [RequireComponent(typeof(Text))]
    public class FpsLabel : MonoBehaviour
    {
        public string Format = "0.00";
        public float UpdateInterval = 0.5f;

        private float _elapsedTime;
        private int _elapsedFrames;
        private bool _hide = false;

        void Awake()
        {
#if !FPS_COUNTER
            Destroy(gameObject);
#endif
        }

        void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.F10))
            {
                _hide = !_hide;
                GetComponent<Text>().enabled = !_hide;
            }

            if (_hide)
            {
                return;
            }

            _elapsedFrames++;
            _elapsedTime += Time.unscaledDeltaTime;

            if (_elapsedTime > UpdateInterval)
            {
                Text label = GetComponent<Text>();
                var fps = _elapsedFrames / _elapsedTime;
                label.text = "FPS: " + fps.ToString(Format);
                _elapsedTime = 0;
                _elapsedFrames = 0;

                // Set the display color to red if fps falls below 30,
                // to yellow if it's between 30 and 60. Set to green if it is 60 or over.
                label.color = fps >= 59.8f
                    ? Color.green
                    : (fps >= 29.8f ? Color.yellow : Color.red);
            }
        }
    }
}
