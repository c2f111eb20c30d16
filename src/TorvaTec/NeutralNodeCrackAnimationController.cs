/*
 * Gives each instance a random rotation about Y in Awake. Start then makes Energybeams scale along
 * Z toward 2 over two seconds, linearly, looping back and forth without end.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class NeutralNodeCrackAnimationController : MonoBehaviour
	{
		public GameObject Energybeams;
		private LoopType m_loopType = LoopType.Yoyo;

		private void Awake()
		{
			var _eulers = transform.eulerAngles;
			_eulers.y = Random.Range(0.0f, 360.0f);
			transform.eulerAngles = _eulers;
		}

		private void Start()
		{
			var _tweenParms = new TweenParams();
			_tweenParms.SetLoops(-1, m_loopType);

			Energybeams.transform.DOScaleZ(2.0f, 2.0f).SetAs(_tweenParms).SetEase(Ease.Linear);
		}
	}
}
