/*
 * Builds a tappable rounded button from two layered children: an SKCanvasView and a Label. The
 * canvas fills the layout and paints the background, the outline and an icon glyph at its right
 * end, while the Label on top shows Text. The colors come from ColorState maps looked up by the
 * private state key, which OnPropertyChanged recomputes from IsError and IsEnabled before asking
 * the canvas to repaint. A release on the canvas or a tap on the label raises OnClick, but only
 * while IsEnabled is true.
 */
using System;
using System.Runtime.CompilerServices;
using ZaldaNex.com.layout;
using SkiaSharp;
using SkiaSharp.Extended.Iconify;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZaldaNex.com.component {
	public class ReadRoundButton : RelativeLayout {
		public static readonly BindableProperty RoundXProperty = BindableProperty.Create("RoundX", typeof(float), typeof(ReadRoundButton), 30f, BindingMode.OneWay);
		public static readonly BindableProperty RoundYProperty = BindableProperty.Create("RoundY", typeof(float), typeof(ReadRoundButton), 30f, BindingMode.OneWay);
		/// <summary>
		/// The default maps each of the three state keys to its own fill color, so
		/// ButtonColor.Get(state) has an entry for every state OnPropertyChanged can pick.
		/// </summary>
		public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(ColorState), typeof(ReadRoundButton), new ColorState { { STATE_ENABLE, Color.White }, { STATE_DISABLE, Color.FromHex("#999999") }, { STATE_ERROR, Color.FromHex("#990000") } }, BindingMode.OneWay);
		public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(ColorState), typeof(ReadRoundButton), new ColorState(Color.FromHex("#999999")), BindingMode.OneWay);
		public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create("StrokeWidth", typeof(float), typeof(ReadRoundButton), 2f, BindingMode.OneWay);
		public static readonly BindableProperty IsErrorProperty = BindableProperty.Create("IsError", typeof(bool), typeof(ReadRoundButton), false, BindingMode.OneWay);

		public event EventHandler OnClick;

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(ReadRoundButton), Color.Black);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(ReadRoundButton), FontAttributes.Bold);
		/// <summary>
		/// The default font size is computed once, when the type's static fields are initialized,
		/// not once per instance.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(ReadRoundButton), App.Screen.GetFontSize(14));
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(ReadRoundButton), string.Empty);

		public static readonly BindableProperty IconNameProperty = BindableProperty.Create("IconName", typeof(string), typeof(ReadRoundButton), "fa-chevron-down");

		public string IconName {
			get => (string)GetValue(IconNameProperty);
			set => SetValue(IconNameProperty, value);
		}

		public float RoundX {
			get => (float)GetValue(RoundXProperty);
			set => SetValue(RoundXProperty, value);
		}

		public float RoundY {
			get => (float)GetValue(RoundYProperty);
			set => SetValue(RoundYProperty, value);
		}

		public ColorState ButtonColor {
			get => (ColorState)GetValue(ButtonColorProperty);
			set => SetValue(ButtonColorProperty, value);
		}

		public ColorState StrokeColor {
			get => (ColorState)GetValue(StrokeColorProperty);
			set => SetValue(StrokeColorProperty, value);
		}

		public float StrokeWidth {
			get => (float)GetValue(StrokeWidthProperty);
			set => SetValue(StrokeWidthProperty, value);
		}

		/// <summary>
		/// These four setters write the new value to the label at once, in addition to storing it.
		/// </summary>
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize {
			get => (double)GetValue(FontSizeProperty);
			set {
				SetValue(ReadRoundButton.FontSizeProperty, value);
				this.label.FontSize = value;
			}
		}

		public string FontFamily {
			get => (string)GetValue(FontFamilyProperty);
			set {
				SetValue(ReadRoundButton.FontFamilyProperty, value);
				this.label.FontFamily = value;
			}
		}

		public Color TextColor {
			get => (Color)GetValue(TextColorProperty);
			set {
				SetValue(ReadRoundButton.TextColorProperty, value);
				this.label.TextColor = value;
			}
		}

		public FontAttributes FontAttributes {
			get => (FontAttributes)GetValue(FontAttributesProperty);
			set {
				SetValue(ReadRoundButton.FontAttributesProperty, value);
				this.label.FontAttributes = value;
			}
		}

		public bool IsError {
			get => (bool)GetValue(IsErrorProperty);
			set {
				// OnPropertyChanged picks the state: error wins over enabled or disabled, and
				// clearing the error picks enable or disable from IsEnabled at that moment.
				SetValue(ReadRoundButton.IsErrorProperty, value);
			}
		}

		/// <summary>
		/// Alignment and Text have no bindable property behind them; they read and write the label
		/// directly, so they cannot be targets of a binding.
		/// </summary>
		public TextAlignment HorizontalTextAlignment {
			get => this.label.HorizontalTextAlignment;
			set => this.label.HorizontalTextAlignment = value;
		}

		public string Text {
			get => this.label.Text;
			set => this.label.Text = value;
		}

		public const string STATE_ENABLE = "enable";
		public const string STATE_DISABLE = "disable";
		public const string STATE_ERROR = "error";

		/// <summary>
		/// Key into ButtonColor and StrokeColor for painting. It starts as enable and is only
		/// reassigned in OnPropertyChanged.
		/// </summary>
		private string state = STATE_ENABLE;

		private Label label;
		private SKCanvasView canvasView;

		public ReadRoundButton() : base() {
			// Setting a property here already runs OnPropertyChanged before label and canvasView
			// exist, which is why that method checks both for null.
			this.HorizontalOptions = LayoutOptions.Start;
			this.VerticalOptions = LayoutOptions.Center;

			// The label starts from the current property values, which are still the defaults at
			// this point.
			this.label = new Label {
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(10, -5),
				TextColor = this.TextColor,
				FontAttributes = this.FontAttributes,
				FontFamily = this.FontFamily,
				FontSize = this.FontSize,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};

			this.canvasView = new SKCanvasView {
				EnableTouchEvents = true
			};

			this.canvasView.PaintSurface += CanvasView_PaintSurface;
			this.canvasView.Touch += CanvasView_Touch;

			// Taps on the label are routed into CanvasView_Touch with null arguments, the path
			// that raises OnClick at once without any touch phases.
			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) => {
				this.CanvasView_Touch(null, null);
			};
			this.label.GestureRecognizers.Add(tap);

			this.Children.Add(this.canvasView,
				Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));

			// Added second, so it draws above the canvas. Its width stops 32 units short of the
			// right edge, leaving the icon area free of text.
			this.Children.Add(this.label,
					Constraint.Constant(0), Constraint.Constant(0),
					Constraint.RelativeToParent((parent) => { return parent.Width - 32; }),
					Constraint.RelativeToParent((parent) => { return parent.Height; }));

			BackgroundColor = Color.Transparent;
		}

		private void setStateDown() {
		}

		private void setStateUp() {
			OnClick?.Invoke(this, EventArgs.Empty);
		}

		private void CanvasView_Touch(object sender, SKTouchEventArgs e) {
			if (IsEnabled) {
				if (e != null) {
					switch (e.ActionType) {
						case SKTouchAction.Entered:
						case SKTouchAction.Exited:
						case SKTouchAction.Cancelled:
							break;
						case SKTouchAction.Pressed:
							// The touch location is compared in pixels, so Width and Height are
							// scaled by density. Only a press inside the right-hand square, as
							// wide as the button is high, passes. For example, Width 200, Height
							// 40 and density 2 need X above 320.
							if (e.Location.X > Width * App.Screen.Density - Height * App.Screen.Density)
								this.setStateDown();
							break;
						case SKTouchAction.Released:
							// Released raises OnClick through setStateUp wherever the finger went
							// down.
							this.setStateUp();
							break;
					}
				} else
					OnClick?.Invoke(this, EventArgs.Empty);
			}

			// Marking the event handled keeps SkiaSharp delivering the later events of the same
			// touch, such as Released after Pressed. It is set even while the button is disabled.
			if (e != null)
				e.Handled = true;
		}

		void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e) {
			var info = e.Info;
			var surface = e.Surface;
			var canvas = surface.Canvas;

			// Sizes are given in units and scaled by density to the canvas's pixels. The rectangle
			// is inset by half the stroke so the outline, centered on its edge, stays inside the
			// surface. For example, StrokeWidth 2 at density 3 gives a 6-pixel stroke and a
			// rectangle from (3,3) of size width-6 by height-6.
			var StrokeWidth = this.StrokeWidth * App.Screen.Density;
			var RoundX = this.RoundX * App.Screen.Density;
			var RoundY = this.RoundY * App.Screen.Density;

			var vwButton = info.Width - StrokeWidth;
			var vhButton = info.Height - StrokeWidth;

			var vxButton = StrokeWidth / 2;
			var vyButton = StrokeWidth / 2;

			canvas.Clear();

			// Draw solid rectangle
			var paint = new SKPaint {
				Style = SKPaintStyle.Fill,
				IsAntialias = true,
				Color = this.ButtonColor.Get(state),
			};
			canvas.DrawRoundRect(SKRect.Create(vxButton, vyButton, vwButton, vhButton), RoundX, RoundY, paint);

			// The outline is drawn over the fill on the same rectangle, in the state's stroke
			// color.
			paint = new SKPaint {
				Style = SKPaintStyle.Stroke,
				IsAntialias = true,
				Color = this.StrokeColor.Get(state),
				StrokeWidth = StrokeWidth,
			};

			canvas.DrawRoundRect(SKRect.Create(vxButton, vyButton, vwButton, vhButton), RoundX, RoundY, paint);

			// The icon is sized to half the rectangle's height and colored like the label text.
			paint = new SKPaint {
				Style = SKPaintStyle.Fill,
				IsAntialias = true,
				Color = this.TextColor.ToSKColor(),
				StrokeWidth = 0.5f,
				TextSize = vhButton * 0.5f
			};

			// IconName is wrapped in double braces, the form DrawIconifiedText expands into the
			// icon glyph. The icon starts one rectangle-height from the right end, with its
			// baseline at 65% of the height. For example, a 594x114 rectangle inset by 3 puts it
			// at x 483, y 74.1, with size 57.
			canvas.DrawIconifiedText("{{" + IconName + "}}", vxButton + vwButton - vhButton, vhButton - vhButton * 0.35f, paint);
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
			base.OnPropertyChanged(propertyName);

			// A change to IsEnabled or IsError, through the setters or SetValue, picks the state;
			// error wins over enabled or disabled.
			if ((propertyName.ToLower().Equals("isenabled") || propertyName.ToLower().Equals("iserror")) && this.label != null) {
				// Keeps the label's enabled state in step with the button.
				this.label.IsEnabled = this.IsEnabled;
				this.state = this.IsError ? STATE_ERROR : (this.IsEnabled ? STATE_ENABLE : STATE_DISABLE);
			}

			// Any property change refreshes all four text values on the label and repaints. This
			// way a value set through SetValue or a binding reaches the label even though it
			// bypasses the setters.
			if (this.label != null) {
				this.label.TextColor = this.TextColor;
				this.label.FontAttributes = this.FontAttributes;
				this.label.FontFamily = this.FontFamily;
				this.label.FontSize = this.FontSize;
			}

			this.canvasView?.InvalidateSurface();
		}
	}
}
