using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
	/// <summary>
	/// Maps state names to colours. Any state without an entry resolves to DefaultColor.
	/// </summary>
	public class ColorState : Dictionary<string, Color>
	{
		public Color DefaultColor { get; set; }

		public string state { get; set; }

		public ColorState()
		{
			DefaultColor = Color.White;
		}

		public ColorState(Color DefaultColor)
		{
			this.DefaultColor = DefaultColor;
		}

		/// <summary>
		/// A null state throws in ContainsKey, because dictionary keys cannot be null.
		/// </summary>
		public SKColor Get(string state)
		{
			Color _color = DefaultColor;
			if (ContainsKey(state))
			{
				_color = this[state];
			}
			return _color.ToSKColor();
		} 

		/// <summary>
		/// Adds a state and returns this map, so that states can be chained.
		/// </summary>
		public new ColorState Add(string state, Color color)
		{
			base.Add(state, color);
			return this;
		}
	}
}
