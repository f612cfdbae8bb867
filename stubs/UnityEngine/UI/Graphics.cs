// Stand-in for the Unity engine (UnityEngine.UI): graphics (Graphic, MaskableGraphic, Text, Image, RawImage) keeping their values, no drawing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		/// <summary>
		/// Unset, this gives null in this stub, unlike Unity, where the getter falls back to the
		/// graphic's default material.
		/// </summary>
		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		/// <summary>Marks layout, vertices and material for a rebuild; nothing is drawn here, so there is nothing to rebuild.</summary>
		public virtual void SetAllDirty() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = String.Empty;
		[SerializeField] bool m_RichText = true;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? String.Empty; }
		}

		public bool supportRichText
		{
			get { return m_RichText; }
			set { m_RichText = value; }
		}
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum OriginHorizontal { Left = 0, Right = 1 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] int m_FillOrigin;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Type type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		/// <summary>Kept within 0..1.</summary>
		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public int fillOrigin
		{
			get { return m_FillOrigin; }
			set { m_FillOrigin = value; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
