/*
 * Gives Kusk a muzzle flash on its cannon tip. PlayMuzzleFlashVFX clones the prefab onto that
 * joint at zero local offset and keeps the clone, so that CleanMuzzleFlashVFX can destroy it.
 */
using JetBrains.Annotations;
using log4net;
using UnityEngine;

public class AnimEventHandlerKusk:HeroAnimationEventHandler
{
        private static readonly ILog logger = LogManager.GetLogger (typeof(AnimEventHandlerKusk));

        [Header ("Kusk VFX")]
        [SerializeField]
        private GameObject muzzleFlashVFX = null;

        [Header ("Kusk VFX positions")]
        [SerializeField]
        private Transform cannonTipJoint = null;

        private GameObject muzzleFlashEffectInstance = null;

        public void PlayMuzzleFlashVFX()
        {
            // Trims the joint's earlier children, all except index 0, before the new flash is
            // added.
            DeleteChildVFXInstances(cannonTipJoint);
            muzzleFlashEffectInstance = Instantiate(muzzleFlashVFX);
            muzzleFlashEffectInstance.transform.SetParent(cannonTipJoint);
            muzzleFlashEffectInstance.transform.localPosition = Vector3.zero;
        }

        public void CleanMuzzleFlashVFX()
        {
            if(muzzleFlashEffectInstance != null)
                Destroy(muzzleFlashEffectInstance);
        }
}
