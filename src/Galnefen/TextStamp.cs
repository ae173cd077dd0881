/*
 * One pooled floating text popup. Spawn styles the TextMeshPro from a TextStampInfo, places the
 * popup and starts Float. Each frame, Float moves, scales and fades the text over the popup's
 * lifetime. When it ends, it clears isAlive and deactivates the object so the manager can reuse
 * it. worldCam and uiCam must be set before Spawn. If uiCam is set, the world position is
 * re-projected into uiCam's space every frame.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen
{
    public class TextStamp : MonoBehaviour
    {
        public bool isAlive;
        public Camera worldCam;
        public Camera uiCam;

        private TextMeshPro _text;
        /// <summary>
        /// The TextMeshPro component is fetched on first access and cached, so callers can use it
        /// right after the object is created.
        /// </summary>
        public TextMeshPro text
        {
            get
            {
                if (_text == null)
                {
                    _text = GetComponent<TextMeshPro>();
                }
                return _text;
            }
        }

        public void Spawn(Vector3 pos, Color color, TextStampInfo info)
        {
            isAlive = true;
            gameObject.SetActive(true);
            transform.position = TranslatePos(pos); //update first so we don't display lerping artifact at incorrect pos
            text.font = info.font;
            text.isOrthographic = info.orthographicMode;
            text.sortingOrder = info.sortOrder;
            text.sortingLayerID = SortingLayer.NameToID(info.sortingLayer);
            text.fontSize = info.fontSize;
            text.color = color;
            if (info.fontMaterial != null)
            {
                text.fontSharedMaterial = info.fontMaterial;
            }
            StartCoroutine(Float(pos, color, info));
        }

        private IEnumerator Float(Vector3 pos, Color color, TextStampInfo info)
        {
            float time = 0;
            while (time < info.lifetime)
            {
                // Recomputed every frame so that the popup stays with its world point while the
                // cameras move.
                Vector3 start = TranslatePos(pos);
                Vector3 end = start + (Vector3.up * info.moveDist);
                time += info.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                // For example, with a lifetime of 1.25 and time at 0.3125, interp is 0.25. At that
                // point the default move and scale curves have reached 1 and alpha is still 1.
                float interp = Mathf.Clamp01(time / info.lifetime);
                // Matching the UI camera's forward direction keeps the text facing that camera.
                if (uiCam != null) transform.forward = uiCam.transform.forward;
                transform.position = VoHelp.FreeLerp(start, end, info.moveCurve.Evaluate(interp));
                transform.localScale = Vector3.one * info.scaleCurve.Evaluate(interp);
                text.color = VoHelp.Alpha(color, info.alphaCurve.Evaluate(interp));
                yield return null;
            }
            isAlive = false;
            gameObject.SetActive(false);
        }

        private Vector3 TranslatePos(Vector3 pos)
        {
            // Without uiCam, pos is used as a world position directly and worldCam is not read.
            if (uiCam == null) return pos;
            Vector3 worldScreenPoint = worldCam.WorldToScreenPoint(pos);
            // The z value from WorldToScreenPoint is the point's depth in front of worldCam.
            // Adding Vector3.forward places the result one unit deeper in front of uiCam.
            return uiCam.ScreenToWorldPoint(worldScreenPoint + Vector3.forward);
        }
    }
}
