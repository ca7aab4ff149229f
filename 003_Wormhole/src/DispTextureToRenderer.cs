/*
 * Puts a Texture2D onto a Renderer's material, either as mainTexture or as the named texture
 * property. Reset puts Unity's built-in white texture back into the same slot. Show stops with an
 * error when no Renderer is assigned, and failures during the assignment are logged with the
 * object's name.
 */
using UnityEngine;

namespace Wormhole
{
    public class DispTextureToRenderer : DisplayBase
    {
        [Header("要用来显示Texture贴图的目标Renderer")]
        public Renderer target;
        [Header("有明确指定的材质贴图名称就填，没有就默认mainTexture")]
        public string targetTextureName = "";
        public void Show(Texture2D value)
        {
            if (target == null)
            {
                Debug.LogError("没有指定target");
                return;
            }
            OnStartShow();
            Debug.Log("value:" + value.width);
            try
            {
                if (string.IsNullOrEmpty(targetTextureName))
                {
                    // Renderer.material gives this renderer its own material instance, so other
                    // renderers sharing the original material are left unchanged.
                    target.material.mainTexture = value;
                }
                else
                {
                    // targetTextureName must be a texture property name of the material's shader,
                    // for example _MainTex.
                    target.material.SetTexture(targetTextureName, value);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(target.gameObject.name + "的渲染器的贴图（" + targetTextureName + "）没能正确替换；" + ex.Message);
            }

            OnEndShow();
        }
        public override void Reset()
        {

            // Runs the base reset first, then blanks the same slot that Show writes to.
            base.Reset();
            try
            {
                if (target != null)
                {
                    if (string.IsNullOrEmpty(targetTextureName))
                    {
                        target.material.mainTexture = Texture2D.whiteTexture;
                    }
                    else
                    {
                        target.material.SetTexture(targetTextureName, Texture2D.whiteTexture);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(target.gameObject.name + "的渲染器的贴图（" + targetTextureName + "）没能正确替换；" + ex.Message);
            }
        }
    }
}
