using DG.Tweening;
using Telnenex.SailCraft.Effect;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Other
{
	/// <summary>
	/// Blink outline material.用于敌方成员进入己方视野后被发现高亮显示
	/// </summary>
	public class BlinkOutlineMaterial : MonoBehaviour
    {
		/// <summary>
		/// Left null until Cache runs; while null, EnableBlink does nothing.
		/// </summary>
		MeshRenderer _mr;
		Shader _outlineShader;
		
		void Start()
		{
			// Cache may already have been called by the spawner before Start, so it is not
			// repeated.
			if(null == _mr)
			{
				Cache();
			}
		}
		
		public void Cache()
		{
			_mr = GetComponent<MeshRenderer>();
			_outlineShader = Shader.Find("SailCraft/OutLine");
		}
		
		/// <summary>
		/// Enables the blink mode.
		/// </summary>
		/// <param name="val">If set to <c>true</c> value.</param>
		public void EnableBlink(bool val)
		{
			if(null == _mr)
			{
				return;
			}
			
			// Renderer.material gives this object its own material instance, so the shader and
			// colour change affect only this unit.
			Material mat = _mr.material;
			
			if(val)
			{
				mat.shader = Shader.Find("Diffuse");
				mat.color = Color.white;

				// Blink
				mat.DOColor(Color.gray, 1.0f).SetEase(Ease.InCubic).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				DG.Tweening.DOTween.Kill(mat, false);
				// Reset after the kill because the tween stops at whatever colour it had reached.
				mat.color = Color.white;
			}
		}

		/// <summary>
		/// Enables the outline
		/// </summary>
		/// <param name="val">If set to <c>true</c> value.</param>
		public void EnableOutline(bool val)
		{
			PostEffect_Outline.DrawOutLine(this.gameObject, val);
		}
	}    
    
}
