/*
 * Swaps the city and water textures and switches between two light objects whenever PlayerTraffic
 * reports a nitro state change. It subscribes in Awake and unsubscribes in OnDestroy, so the
 * static event stops calling this object once it is destroyed.
 */
using UnityEngine;

namespace CrossRoad
{
	public class EnviromentManager : MonoBehaviour
	{
		public Material cityMaterial, waterMaterial;
		public Texture cityNormalTexture, cityNitroTexture;
		public Texture waterNormalTexture, waterNitroTexture;
		public GameObject lightNormal, lightNitro;

		void OnDestroy()
		{
			PlayerTraffic.OnNitroStateChanged -= PlayerTraffic_OnNitroStateChanged;
		}

		void Awake()
		{
			PlayerTraffic.OnNitroStateChanged += PlayerTraffic_OnNitroStateChanged;
		}

		void PlayerTraffic_OnNitroStateChanged(bool nitroOn)
		{
			cityMaterial.mainTexture = !nitroOn ? cityNormalTexture : cityNitroTexture;
			waterMaterial.mainTexture = !nitroOn ? waterNormalTexture : waterNitroTexture;

			lightNormal.SetActive(!nitroOn);
			lightNitro.SetActive(nitroOn);
		}
	}
}
