/*
 * Shows a Texture2D on a UI Image by wrapping it in a new Sprite, and Reset swaps in a sprite made
 * from Unity's white texture. A missing Image target stops Show with an error.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wormhole
{
    public class DispTextureToUIImage : DisplayBase
    {
        [Header("要用来显示Texture贴图的目标Renderer")]
        public Image target;
        public void Show(Texture2D value)
        {
            if (target == null)
            {
                Debug.LogError("没有指定target");
                return;
            }
            OnStartShow();
            try
            {
                // The sprite covers the whole texture with its pivot at the bottom-left corner
                // (0,0). Each call creates a new Sprite object.
                target.sprite = Sprite.Create(value, new Rect(0, 0, value.width, value.height), new Vector2(0, 0));
            }
            catch (System.Exception ex)
            {
                Debug.LogError(target.gameObject.name + "的贴图没能正确替换；" + ex.Message);
            }
            OnEndShow();
        }

        public override void Reset()
        {
            base.Reset();
            try
            {
                if (target != null)
                {
                    target.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, Texture2D.whiteTexture.width, Texture2D.whiteTexture.height), new Vector2(0, 0));
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(target.gameObject.name + "的贴图没能正确替换；" + ex.Message);
            }
        }
    }
}
