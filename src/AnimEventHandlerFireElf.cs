/*
 * Gives the Fire Elf a charge effect on its bow joint. PlayArrowChargeVFX clones the prefab onto
 * the joint at zero local offset and keeps the clone, so that CleanArrowChargeVFX can destroy it.
 */
using JetBrains.Annotations;
using log4net;
using UnityEngine;

public class AnimEventHandlerFireElf:HeroAnimationEventHandler
{
        private static readonly ILog logger = LogManager.GetLogger (typeof(AnimEventHandlerFireElf));

        [Header ("FireElf VFX")]
        [SerializeField]
        private GameObject  chargeArrowVFX = null;

        [Header ("FireElf VFX positions")]
        [SerializeField]
        private Transform bowJoint = null;

        private GameObject  chargeArrowEffectInstance = null;

        public void PlayArrowChargeVFX()
        {
            // Trims the joint's earlier children, all except index 0, before adding the new clone.
            DeleteChildVFXInstances(bowJoint);
            chargeArrowEffectInstance = Instantiate(chargeArrowVFX);
            chargeArrowEffectInstance.transform.SetParent(bowJoint);
            chargeArrowEffectInstance.transform.localPosition = Vector3.zero;
        }

        public void CleanArrowChargeVFX()
        {
            if(chargeArrowEffectInstance != null)
                Destroy(chargeArrowEffectInstance);
        }
}
