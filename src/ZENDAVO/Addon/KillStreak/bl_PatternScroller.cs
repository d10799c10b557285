/*
 * Scrolls a RawImage's texture sideways by moving its UV rectangle in each OnUpdate, and does
 * nothing if no RawImage is found on the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.KillStreak
{
	public class bl_PatternScroller : bl_MonoBehaviour
    {
        RawImage image;
        float X;

        protected override void Awake()
        {
            base.Awake();
            image = GetComponent<RawImage>();
        }

        public override void OnUpdate()
        {
            if (image == null) return;

            // Grows by 5 per second and is written as an absolute offset, so after 2 seconds
            // uvRect.x is 10.
            X += Time.deltaTime * 5;

            Rect rect = image.uvRect;
            Vector2 pos = rect.position;

            pos.x = X;
            rect.position = pos;
            image.uvRect = rect;
        }
    }
}
