/*
 * Assigns a Texture2D directly to a UI RawImage, which needs no Sprite wrapper, and Reset swaps in
 * Unity's white texture. Show stops with an error when no RawImage is assigned.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Wormhole
{
    public class DispTextureToUIRawImage : DisplayBase
    {
        [Header("要用来显示Texture贴图的目标Renderer")]
        public RawImage target;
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
                target.texture = value;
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
                    // Reset leaves the image untouched when target is unassigned, because the null
                    // check comes before the assignment.
                    target.texture = Texture2D.whiteTexture;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(target.gameObject.name + "的贴图没能正确替换；" + ex.Message);
            }
        }
    }
}
