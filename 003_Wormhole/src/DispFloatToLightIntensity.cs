/*
 * Sets a light's intensity straight from the float, with no clamping or scaling, and records the
 * intensity in Start so Reset can restore it.
 */
using UnityEngine;

namespace Wormhole
{
    public class DispFloatToLightIntensity : DisplayBase
    {

        [Header("要改变亮度的灯光")]
        public Light targetLight;
        private float oriValue;

        public void Show(float value)
        {
            OnStartShow();

            if (targetLight != null)
            {
                targetLight.intensity = value;
            }

            OnEndShow();
        }

        private void Start()
        {
            if (targetLight != null)
            {
                // If Reset runs before Start, oriValue is still 0 and the light is set to zero
                // intensity.
                oriValue = targetLight.intensity;
            }
        }

        /// <summary>
        /// 恢复运行前的状态
        /// </summary>
        public override void Reset()
        {
            if (targetLight != null)
            {
                targetLight.intensity = oriValue;
            }
        }

    }
}
