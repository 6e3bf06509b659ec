/*
 * Moves another RectTransform to the first or last character of this Text each time the text mesh
 * is rebuilt. ModifyMesh only reads the generated vertices and leaves the text mesh unchanged. It
 * averages the six vertices of one character, converts that point to world space and adds a
 * horizontal Offset. It also runs in edit mode, so the target follows the text while editing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Utilities {
    [RequireComponent(typeof(Text))]
    [ExecuteInEditMode]
    public class UIAnchorBasedOnText : BaseMeshEffect
    {
        public enum EAnchoredMethod
        {
            First =0,
            Last=1,
        }

        [Tooltip("RectTransform that will be anchored")]
        public RectTransform RectTransform;
        public EAnchoredMethod Method;
        public float Offset = 0f;
        public int IgnoredCharacterCount = 0;
        public bool HorizontalOnly = false;

        private Text _textComponent;
        private const int _verticesPerCharacter = 6;
        private readonly List<UIVertex> _vertices = new List<UIVertex>();

        /// <summary>
        /// Caches the Text on first use and reports whether both the Text and the target
        /// RectTransform are present; ModifyMesh does nothing otherwise.
        /// </summary>
        private bool Initialize()
        {
            if(_textComponent == null)
            {
                _textComponent = GetComponent<Text>();
            }
            return RectTransform != null && _textComponent != null;
        }


        /// <summary>
        /// Averages six vertices from startIndex, stepping by increment, then returns the point in
        /// world space. First with two skipped characters averages indices 12 to 17; Last over 60
        /// vertices averages 59 down to 54. If the range leaves the buffer, as with empty text, it
        /// returns Vector3.zero.
        /// </summary>
        public Vector3 CenterOfQuad(List<UIVertex> buffer, int startIndex, int increment)
        {
            var pos = Vector3.zero;
            int lastIndex = startIndex + (_verticesPerCharacter - 1) * increment;
            if (lastIndex >= buffer.Count || lastIndex < 0)
            {
                return Vector3.zero;
            }

            for (int i = 0; i < _verticesPerCharacter; i++)
            {
                pos += buffer[startIndex + i*increment].position;
            }
            pos /= _verticesPerCharacter;
            return transform.TransformPoint(pos);
        }

        private Vector3 CenterOfFirstQuad(List<UIVertex> buffer, int charactersToSkip=0)
        {
            return CenterOfQuad(buffer, charactersToSkip*_verticesPerCharacter, 1);
        }

        private Vector3 CenterOfLastQuad(List<UIVertex> buffer, int charactersToSkip=0)
        {
            return CenterOfQuad(buffer, buffer.Count - 1 - charactersToSkip * _verticesPerCharacter,-1);
        }

        public override void ModifyMesh(VertexHelper vertexHelper)
        {
            if (!IsActive())
                return;

            if (!Initialize())
                return;

            _vertices.Clear ();
            vertexHelper.GetUIVertexStream (_vertices);

            Vector3 currentPos = RectTransform.position;

            Vector3 newPos;

            // Skipped characters apply only when the text begins with a color tag, and only for
            // First.
            int charactersToSkip = _textComponent.text.StartsWith("<color=") ? IgnoredCharacterCount : 0;
            switch(Method)
            {
                case EAnchoredMethod.First:
                    // Offset is added in world units along the world x axis, after the conversion
                    // from local space.
                    newPos = CenterOfFirstQuad (_vertices, charactersToSkip) + Vector3.right*Offset;
                    break;
                case EAnchoredMethod.Last:
                    newPos = CenterOfLastQuad(_vertices, 0) + Vector3.right * Offset;
                    break;
                default: 
                    return;                        
            }

            // Keeps the target's current y and z so that only its x follows the text.
            if(HorizontalOnly)
            {
                newPos.y = currentPos.y;
                newPos.z = currentPos.z;
            }

            RectTransform.position = newPos;
        }
    }
}
