/*
 * Steps the sibling Animator once, by this frame's delta, whenever the component is enabled.
 */
using UnityEngine;

namespace Galnefen
{
    public class AnimatorFixer : MonoBehaviour
    {
        void OnEnable()
        {
            GetComponent<Animator>().Update(Time.deltaTime);
        }
    }
}
