/*
 * Caches the first Renderer on this object or its children at each enable, unless _findRenderer is
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.Components
{
	public class FoodViewComponent : MonoBehaviour
	{
		[SerializeField] private bool _findRenderer = true;
		private Renderer _renderer;

		public Renderer Renderer => _renderer;

		private void OnEnable()
		{
			if (_findRenderer)
			{
				_renderer = GetComponentInChildren<Renderer>();
			}
		}
	}
}
