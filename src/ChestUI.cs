/*
 * Base chest view; Init is empty here, for subclasses to override.
 */
using UnityEngine;
public class ChestUI : MonoBehaviour
	{
		public virtual void Init (ChestCardDefinition chestDef)
		{
		}
	}
