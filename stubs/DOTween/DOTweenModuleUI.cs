// Stand-in for DOTween's UI module (DG.Tweening): the fade of a UI Image.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        /// <summary>Tweens the image's alpha from what it is to endValue; the colour is kept.</summary>
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float from = target.color.a;
            return new Tweener(duration, e =>
            {
                Color c = target.color;
                c.a = Mathf.LerpUnclamped(from, endValue, e);
                target.color = c;
            });
        }
    }
}
