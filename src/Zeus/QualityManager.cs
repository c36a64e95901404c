/*
 * Classifies the device as HD when its GPU supports textures of at least 4096 pixels and, on
 * Android only, it has at least 1700 MB of RAM.
 */
using UnityEngine;
using Dravetor.Patterns;

namespace Zeus
{
	public class QualityManager : UnitySingleton<QualityManager>
	{
		const int MIN_4K_TEXTURE_SIZE = 4096;
		const int MIN_RAM_SIZE = 1700;


		public bool IsHD
		{
			get
			{
				bool hasDispTexturesIos = SystemInfo.maxTextureSize >= MIN_4K_TEXTURE_SIZE;
				bool hasMinimalRequirementsIos = ( Application.platform != RuntimePlatform.Android ) || ( SystemInfo.systemMemorySize >= MIN_RAM_SIZE );
				return hasDispTexturesIos && hasMinimalRequirementsIos;
			}
		}
	}
}
