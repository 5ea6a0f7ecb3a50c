/*
 * Grows the object from zero to unit scale over about 0.1 seconds, using a coroutine started in
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateFen.StylizedWoodMonsters.AnimationGallery.Entities
{
    public class SummonedMinion : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(AppearAnimation());
        }

        IEnumerator AppearAnimation()
        {
            transform.localScale = Vector3.zero;

            float duration = 0.1f;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                // Scale is set before elapsed advances, so the first frame shows zero. The
                // assignment after the loop lands exactly on one.
                transform.localScale = Vector3.one * (elapsed / duration);
                elapsed += Time.deltaTime;
                yield return null;
            }

            transform.localScale = Vector3.one;
        }
    }
}
