/*
 * Holds the tunable colors, materials, textures and timing values set in the inspector. Other
 * components read them through the static Instance, as GameCamera does for its explosion shake.
 * The lookup caches the first GraphicManager found in the scene. Each frame, Update writes
 * TMP_EnvColor to the global shader property _EnvColor, so shaders that read it follow inspector
 * changes at runtime.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace TorvaTec
{
	///<summary>
	///Graphical Manager with all the different settings for all the different View Graphics
	///</summary>
	public class GraphicManager : MonoBehaviour
	{
		public Material[] RarityMaterials;
		public Color[] RarityColors;
		public Material[] PlayerMaterialsNodes;
		public Material[] PlayerMaterialsVirus;
		public Material[] PlayerMaterialsUpgrade;

		/// <summary>
		/// Player Color is blended with this color rgb value, by this color alpha value
		/// </summary>
		[Tooltip("Player Color is blended with this color rgb value, by this color alpha value")]
		public Color WeakPlayerColor = Color.gray;

		/// <summary>
		/// Starts with five entries; the inspector can resize it.
		/// </summary>
		public Color[] PlayerColors = new Color[5];

		public Color TMP_EnvColor;
		public float LabelBrightnessIncrease;

		//-- pretty PARAMETER
		public float PaintCookieScale = 15.0f;

		public float CitySpawnDelay = 0.25f;
		public float CitySpawnDuration = 1.0f;
		public float CityRemoveTime = 0.5f;

		public float NeutralSpawnDelay = 0.25f;
		public float NeutralSpawnDuration = 1.0f;

		public float ContainerMinDisplayScale = 0.01f;
		public float ContainerMinScale = 0.25f;
		public float ContainerMaxScale = 1.0f;
		public float ContainerSpawnDelay = 0.25f;
		public float ContainerScaleSmoothTime = 2.0f;
		public float ContainerRotateSpeed = 50.0f;
		public float ContainerFullEffectDuration = 1.0f;
		public float ToggleUpgradeDuration = 0.25f;

		public float ExplosionDelay = 0.0f;
		public float ShieldFadeDuration = 0.75f;
		public float ExplosionDuration = 0.5f;
		public Color ExplosionPaintColor;
		public float ExplosionPaintPaintCookieScale = 5.0f;
		public float ExplosionCameraShakeIntensity = 1.0f;
		public int ExplosionCameraShakeVibrato = 20;

		public Color NeutralStatePaintColor;
		public float NeutralStatePaintCookieScale = 15.0f;

		public float StatusBarPanelFadeDuration = 0.25f;

		public Color[] PlanetColors;
		public Texture[] PlanetColorCorrections;
		public Texture StandardLut;

		public static GraphicManager Instance
		{
			[NotNull]
			get { return m_instance != null ? m_instance : (m_instance = GameObject.FindObjectOfType<GraphicManager>()); }
		}

		private static GraphicManager m_instance = null;

		void Update()
		{
			// Runs every frame, so a later change to TMP_EnvColor reaches shaders by the next
			// frame.
			Shader.SetGlobalColor("_EnvColor", TMP_EnvColor);
		}
	}
}
