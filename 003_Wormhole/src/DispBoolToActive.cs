/*
 * Sets every listed GameObject active or inactive from one bool, between the OnStartShow and
 * OnEndShow calls. With inverse set, true hides the objects and false shows them.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public class DispBoolToActive : DisplayBase
    {
        [Header("默认true显示，false隐藏；inverse勾选的话，则相反")]
        public bool inverse;

        [Header("触发要激活显示的物体列表")]
        public GameObject[] targetGameObjects;


        public void Show(bool value)
        {
            OnStartShow();

            if (inverse)
            {
                // Every entry must be assigned. An empty array changes nothing.
                for (int i = 0, count = targetGameObjects.Length; i < count; i++)
                {

                    targetGameObjects[i].SetActive(!value);
                }
            }
            else
            {
                for (int i = 0, count = targetGameObjects.Length; i < count; i++)
                {
                    targetGameObjects[i].SetActive(value);
                }
            }

            OnEndShow();
        }


    }
}
