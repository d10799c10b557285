using System;
using System.Collections;
using UnityEngine;

namespace ZENDAVO.Addon.News
{
    /// <summary>
    /// Fades the banner out, calls the signal (the next post is drawn then) and fades it back in.
    /// </summary>
    public class bl_NewsFadeTransition : bl_NewsTransitionBase
    {
        [SerializeField] private CanvasGroup canvasGroup = null;
        [SerializeField] private float fadeDuration = 0.25f;

        public override void DoTransition(Action signal)
        {
            // A newer transition replaces one still running; its signal draws the newer post.
            StopAllCoroutines();
            if (!isActiveAndEnabled)
            {
                signal?.Invoke();
                return;
            }
            StartCoroutine(Fade(signal));
        }

        IEnumerator Fade(Action signal)
        {
            yield return FadeTo(0);
            signal?.Invoke();
            yield return FadeTo(1);
        }

        IEnumerator FadeTo(float target)
        {
            float start = canvasGroup.alpha;
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime / fadeDuration;
                canvasGroup.alpha = Mathf.Lerp(start, target, t);
                yield return null;
            }
        }
    }
}
