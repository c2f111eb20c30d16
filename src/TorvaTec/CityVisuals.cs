/*
 * Drives a city's on-screen effects: the neutral-state fill, shield fade, incoming marker, upgrade
 * fill sweep, buff and debuff particles, and a looping energy ring. Start runs Init, which hides
 * the toggled objects, resets the ring and caches the child NodeContainer whose booster data the
 * ring reads later. Tweens come from DOTween and the fade-outs are tagged with the object they
 * affect, so turning an effect back on can kill a pending fade. Colours and fills are set on
 * sharedMaterial, so every renderer using that material changes with them.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class CityVisuals : MonoBehaviour
	{
		/// <summary>
		/// The range of the upgrade shader's _Fill value that is swept when the effect is toggled.
		/// </summary>
		private const float MIN_UPGRADE_FILL = -3f;
		private const float MAX_UPGRADE_FILL = 3f;
		private const float NEUTRAL_STATE_SMOOTH_TIME = 0.15f;
		/// <summary>
		/// Clamp ranges for the ring's peak scale and for how far it rises in EmitEnergyRing.
		/// </summary>
		private const float MIN_RINGSIZE = 1.5f;
		private const float MAX_RINGSIZE = 4f;
		private const float MIN_MOVEDISTANCE = 1.5f;
		private const float MAX_MOVEDISTANCE = 2.25f;

		public GameObject NeutralStateObject;
		public GameObject ShieldObject;
		public GameObject IncomingObject;
		public GameObject UpgradeObject;
		public GameObject NeutralStatePaintCookieObject;

		public Renderer UpgradeRenderer;
		public Renderer ShieldRenderer;
		public Renderer NeutralStateRenderer;
		public Renderer NeutralStatePaintCookieRenderer;

		public GameObject EnergyRing;
		public Mesh EnergyRingDefault;
		public Mesh EnergyRingAttack;
		public Mesh EnergyRingDefense;
		public Mesh EnergyRingStorage;
		public Mesh EnergyRingProduction;		
		public float RingSize;
		public float CrystalSize;
		public Vector3 RingScale;

		public ParticleSystem OneTimeBuffEffectParticles;
		public ParticleSystem OneTimeDebuffEffectParticles;
		public ParticleSystem BuffEffectParticles;
		public ParticleSystem DebuffEffectParticles;
		/// <summary>
		/// Cached in Init so the debuff's continuous emission can be switched on and off directly.
		/// </summary>
		private ParticleSystem.EmissionModule _debuffEffectEmission;
		
		/// <summary>
		/// Holds the current loop of the energy ring. ResetRing kills it, which also ends the loop
		/// because its final callback never runs.
		/// </summary>
		private Sequence _energyRingSequence; 

		private NodeContainer _nodeContainer;

		public void Start()
		{
			Init();
		}
		
		public void Init()
		{
			NeutralStateObject.SetActive(false);
			ShieldObject.SetActive(false);
			IncomingObject.SetActive(false);
			UpgradeObject.SetActive(false);
			InitRingAnimation();
			
			NeutralStateObject.transform.localScale = Vector3.one;

			_debuffEffectEmission = DebuffEffectParticles.emission;
			_debuffEffectEmission.enabled = false;
		}
		#region Neutral

		public void ToggleNeutralStateVisuals(bool _state)
		{
			NeutralStateObject.SetActive(_state);
			SetNeutralFill(_state ? 1f : 0f);

			// Gives a random spin about the vertical axis each time the state is turned on.
			if (_state)
				NeutralStateObject.transform.Rotate(Vector3.up, Random.Range(0f, 360f));
		}

		#endregion
		
		#region Shield

		public void ToggleShieldEffect(bool _state)
		{
			// A fade-out still running is dropped, so the shield turned on again fades back in.
			if (_state && DOTween.Kill(ShieldObject) > 0)
				ShieldObject.SetActive(false);

			// If the shield is already in the requested state, there is nothing to fade.
			if (ShieldObject.activeSelf == _state)
				return;

			if (_state)
			{
				ShieldObject.SetActive(true);
				// Fades the alpha up from the 0 that SetShieldEffectColor sets.
				ShieldRenderer.sharedMaterial.DOFade(1f, "_Color", GraphicManager.Instance.ShieldFadeDuration);
			}
			else
			{
				// The object is hidden only once the fade completes. The id lets a later turn-on
				// find and kill this tween.
				ShieldRenderer.sharedMaterial.DOFade(0f, "_Color", GraphicManager.Instance.ShieldFadeDuration)
					.SetId(ShieldObject).OnComplete(() => {ShieldObject.SetActive(false);});
			}
		}

		public void SetShieldEffectColor(Color _color)
		{
			// Alpha is zeroed so the shield stays invisible until ToggleShieldEffect fades it in.
			_color.a = 0f;
			ShieldRenderer.sharedMaterial.color = _color;
		}

		#endregion

		#region Incoming

		public void ToggleIncomingEffect(bool _state)
		{
			IncomingObject.SetActive(_state);
		}

		#endregion

		#region Buff/Debuff

		public void OneTimeBuffEffect()
		{
			OneTimeBuffEffectParticles.gameObject.SetActive(true);
			// Stop and Clear before Play restart the burst from its beginning, even if an earlier
			// burst is still playing.
			OneTimeBuffEffectParticles.Stop();
			OneTimeBuffEffectParticles.Clear();
			OneTimeBuffEffectParticles.Play();
		}
		
		public void OneTimeDebuffEffect()
		{
			OneTimeDebuffEffectParticles.gameObject.SetActive(true);
			OneTimeDebuffEffectParticles.Stop();
			OneTimeDebuffEffectParticles.Clear();
			OneTimeDebuffEffectParticles.Play();
		}
		
		public void StartBuffEffect()
		{
			StartRingAnimation();
			OneTimeBuffEffect();
		}
		
		public void StopBuffEffect()
		{
			// Hides the ring and kills its loop. The buff particles are not touched.
			ResetRing(false);
		}

		public void StartDebuffEffect()
		{
			DebuffEffectParticles.gameObject.SetActive(true);
			OneTimeDebuffEffect();
			// Continuous emission runs until StopDebuffEffect turns it off.
			_debuffEffectEmission.enabled = true;
		}

		public void StopDebuffEffect()
		{
			_debuffEffectEmission.enabled = false;
			DebuffEffectParticles.gameObject.SetActive(false);
		}

		#endregion

		#region Upgrade

		public void ToggleUpgradeEffect(bool _state)
		{
			if (_state)
			{
				UpgradeObject.SetActive(true);
				// A fade-out still running is dropped, so it can't hide the effect turned on again.
				DOTween.Kill(UpgradeObject);
				// Restarts the sweep from the bottom, so it always plays fully from -3 to 3.
				UpgradeRenderer.sharedMaterial.SetFloat("_Fill", MIN_UPGRADE_FILL);
				UpgradeRenderer.sharedMaterial.DOFloat(MAX_UPGRADE_FILL, "_Fill", GraphicManager.Instance.ToggleUpgradeDuration);
			}
			else
			{
				// Sweeps back down, then DisableUpgradeEffect hides the object. The id lets a
				// later turn-on kill this tween first.
				UpgradeRenderer.sharedMaterial.DOFloat(MIN_UPGRADE_FILL, "_Fill", GraphicManager.Instance.ToggleUpgradeDuration).SetId(UpgradeObject).OnComplete(DisableUpgradeEffect);
			}
		}

		public void SetUpgradeEffectColor(Color _color)
		{
			UpgradeRenderer.sharedMaterial.color = _color;
		}

		#endregion
		
		#region Neutral state

		public void SetNeutralFill(float _fill, TweenCallback _callback = null)
		{
			NeutralStatePaintCookieRenderer.sharedMaterial.color = GraphicManager.Instance.NeutralStatePaintColor;
			// Running tweens on the material and on the cookie transform are killed first, so a
			// new fill target does not compete with an old one.
			DOTween.Kill(NeutralStateRenderer.sharedMaterial);
			NeutralStateRenderer.sharedMaterial.DOFloat(_fill, "_Fill", NEUTRAL_STATE_SMOOTH_TIME);

			DOTween.Kill(NeutralStatePaintCookieObject.transform);
			// Scale is proportional to the fill, so a fill of 0 shrinks the cookie to nothing. The
			// callback fires when this scale tween ends.
			Tweener scaleTween = NeutralStatePaintCookieObject.transform.DOScale(_fill * GraphicManager.Instance.NeutralStatePaintCookieScale, NEUTRAL_STATE_SMOOTH_TIME);
			if(_callback != null)
				scaleTween.OnComplete(_callback);
		}

		#endregion

		#region Ring
		private void StartRingAnimation()
		{
			// Relies on the _nodeContainer cached by InitRingAnimation during Init.
			ResetRing(true);
			ChangeRingVisuals(_nodeContainer.Data.CardBooster.IconName);
			EmitEnergyRing();
		}

		private void InitRingAnimation()
		{			
			ResetRing(true);
			// Passing true also searches inactive children.
			_nodeContainer = gameObject.GetComponentInChildren<NodeContainer>(true);
		}
		
		private void ResetRing(bool _active)
		{
			EnergyRing.transform.localPosition = Vector3.zero;
			EnergyRing.transform.localScale = RingScale;
			
			if (_energyRingSequence != null)
				_energyRingSequence.Kill();
			
			EnergyRing.SetActive(_active);
		}

		private void DisableUpgradeEffect()
		{
			UpgradeObject.SetActive(false);
		}
		
		private void EmitEnergyRing()
		{
			// Without the container or its visuals, the ring stays where ResetRing left it and no
			// loop starts.
			if (_nodeContainer == null)
				return;
			
			if (_nodeContainer.ContainerVisuals == null)
				return;
			
			EnergyRing.transform.localPosition = Vector3.zero;
			
			// Example: RingSize 2 at container scale 3 gives 6, which is clamped to 4.
			float ringSize = Mathf.Clamp((RingSize * _nodeContainer.ContainerVisuals.Scale),MIN_RINGSIZE,MAX_RINGSIZE);
			float crystalDistance = Mathf.Clamp(CrystalSize * _nodeContainer.ContainerVisuals.Scale, MIN_MOVEDISTANCE, MAX_MOVEDISTANCE);

			// Higher rarity pulses faster: rarity 0 gives 2 seconds and rarity 3 gives 0.5
			// seconds.
			float duration = 2f / (_nodeContainer.Data.CardBooster.Rarity + 1f);

			_energyRingSequence = DOTween.Sequence();
			// The ring rises for the whole duration. Meanwhile it grows to ringSize in the first
			// third and shrinks to 0.25 over the remaining two thirds.
			_energyRingSequence.Append(EnergyRing.transform.DOLocalMoveY(crystalDistance, duration));
			_energyRingSequence.Insert(0f, EnergyRing.transform.DOScale(ringSize, duration * 0.33f).SetEase(Ease.OutCirc));
			_energyRingSequence.Insert(duration * 0.33f, EnergyRing.transform.DOScale(0.25f, duration * 0.66f).SetEase(Ease.InCirc));
			// Calling itself at the end restarts the ring from the bottom, looping until the
			// sequence is killed.
			_energyRingSequence.AppendCallback(EmitEnergyRing);
		}

		private void ChangeRingVisuals(string _category)
		{
			Mesh ringIcon;

			// Categories not listed here get the default mesh.
			switch (_category)
			{
					case "attackTime":
						ringIcon = EnergyRingAttack;
						break;
					case "shieldTime":
						ringIcon = EnergyRingDefense;
						break;
					case "speedTime":
						ringIcon = EnergyRingDefense;
						break;
					case "productionTime":
						ringIcon = EnergyRingProduction;
						break;
					default:
						ringIcon = EnergyRingDefault;
						break;
			}

			EnergyRing.gameObject.GetComponent<MeshFilter>().mesh = ringIcon;
		}
		#endregion
	}
}
