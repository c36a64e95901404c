/*
 * Adds the Crypt Lord's own effect clones on top of the shared hero effects. Each Play method
 * clones a serialized prefab, parents it to a joint and keeps the clone in a field, so that the
 * matching Clean method can destroy it. PlaySpawnVFX pairs with CleanSpawnVFX, and PlayAttackVFX
 * pairs with CleanAttackVFX.
 */
using Fabric;
using JetBrains.Annotations;
using log4net;
using UnityEngine;
using Zeus.Particles;

public class AnimEventHandlerCryptlord : HeroAnimationEventHandler
{
		private static readonly ILog logger = LogManager.GetLogger (typeof(AnimEventHandlerCryptlord));

		[Header ("Crypt Lord VFX")]
		[SerializeField]
		private GameObject	handMagicVFX = null;

		[SerializeField]
		private GameObject staffEmissionVFX = null;

		[SerializeField]
		private GameObject castleAttackVFX = null;

		[SerializeField]
		private Vector3 castleAttackScale = Vector3.zero;

		[Header ("Crypt Lord VFX positions")]
		[SerializeField]
		private Transform staffJoint = null;

		[SerializeField]
		private Transform leftWristJoint = null;

		[SerializeField]
		private Transform rightWristJoint = null;

		/// <summary>
		/// Holds the clones from the latest Play call; a repeated call overwrites them, so the
		/// Clean methods reach only the newest clones.
		/// </summary>
		private GameObject staffEmissionInstance = null;
		private GameObject leftHandEffectInstance = null;
		private GameObject rightHandEffectInstance = null;
		private GameObject attackVFXInstance = null;

		public void PlaySpawnVFX()
		{
			// SetParent keeps the clone's world position by default, so localPosition is zeroed
			// afterwards to snap the clone onto the joint.
			staffEmissionInstance = Instantiate(staffEmissionVFX);
			staffEmissionInstance.transform.SetParent(staffJoint);
			staffEmissionInstance.transform.localPosition = Vector3.zero;

			leftHandEffectInstance = Instantiate(handMagicVFX);
			leftHandEffectInstance.transform.SetParent(leftWristJoint);
			leftHandEffectInstance.transform.localPosition = Vector3.zero;

			rightHandEffectInstance = Instantiate(handMagicVFX);
			rightHandEffectInstance.transform.SetParent(rightWristJoint);
			rightHandEffectInstance.transform.localPosition = Vector3.zero;
		}

		public void CleanSpawnVFX()
		{
			if(staffEmissionInstance != null)
				Destroy(staffEmissionInstance);

			if(leftHandEffectInstance != null)
				Destroy(leftHandEffectInstance);

			if(rightHandEffectInstance != null)
				Destroy(rightHandEffectInstance);
		}

		public void PlayAttackVFX()
		{
			// The base helper destroys staffJoint's children from the last index down to index 1
			// before the new clone is added.
			DeleteChildVFXInstances(staffJoint);
			attackVFXInstance = Instantiate(castleAttackVFX);
			attackVFXInstance.transform.SetParent(staffJoint);
			attackVFXInstance.transform.localPosition = Vector3.zero;
			attackVFXInstance.transform.localScale = castleAttackScale;
		}

		public void CleanAttackVFX()
		{
			if(attackVFXInstance != null)
				Destroy(attackVFXInstance);
		}
}
