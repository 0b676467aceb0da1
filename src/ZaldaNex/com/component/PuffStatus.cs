/*
 * Draws a round status badge on a Skia canvas and reports touch gestures, and also provides a text
 * field with a painted rounded border. In the badge, a string State picks the fill and border
 * colors from two ColorState maps and picks the shape. The animate state starts a background loop
 * that advances a fill fraction and asks the main thread to redraw. Any other state stops that
 * loop, and SetPorcentaje sets the fraction directly. EntryRound lays a transparent Entry over a
 * canvas that paints a rounded rectangle, with colors chosen by an enable, disable or error key
 * that is worked out in OnPropertyChanged.
 */
using ZaldaNex.com.layout;
using ZaldaNex.com.style;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
	public class PuffStatus : SKCanvasView, IDisposable
	{
		/// <summary>
		/// Defaults to STATE_NOT_PAIR. Every change goes through OnPropertyChanged, which starts or
		/// stops the animation loop.
		/// </summary>
		public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(string), typeof(PuffStatus), STATE_NOT_PAIR, BindingMode.TwoWay);

		/// <summary>
		/// These names are both the values of State and the keys of the color maps. A State missing
		/// from a map falls back to that map's DefaultColor, which is white for maps built with the
		/// parameterless constructor.
		/// </summary>
		public const string STATE_PAIR = "pair";
		public const string STATE_NOT_PAIR = "notpair";
		public const string STATE_SELECTED = "selected";
		public const string STATE_ANIMATE_PAIR = "animatepair";
		public const string STATE_PORCENTAJE = "porcentaje";

		public event EventHandler OnClick;
		public event EventHandler OnPress;
		public event EventHandler OnRelease;
		public event EventHandler OnCancel;
		public event EventHandler OnSwapLeft;
		public event EventHandler OnSwapRight;

		public string State
		{
			get
			{
				return (string)GetValue(StateProperty);
			}
			set
			{
				SetValue(StateProperty, value);
			}
		}

		ColorState BackgroundColorState;
		ColorState StrokeColorState;

		/// <summary>
		/// Fill fraction of the circle. From 0 to 1 the wedge grows, and from 1 to 2 it shrinks
		/// while its start angle moves around the circle.
		/// </summary>
		private float porcentaje = 0;
		/// <summary>
		/// Set when the animate state is entered and cleared by any other state. The loop exits
		/// once it reads false, and painting checks it before looking at State.
		/// </summary>
		private bool animation = false;

		/// <summary>
		/// If State is already STATE_PORCENTAJE, SetValue raises no change, so the explicit
		/// InvalidateSurface is what redraws the new fraction. For example, 0.25 fills a quarter
		/// wedge from 12 to 3 o'clock.
		/// </summary>
		public void SetPorcentaje(float value)
		{
			porcentaje = value;
			State = PuffStatus.STATE_PORCENTAJE;
			this.InvalidateSurface();
		}		

		SKBitmap bitmap; 

		/// <summary>
		/// A plain property: changing it does not redraw until something else invalidates the
		/// surface.
		/// </summary>
		public bool IsImageVisible { get; set; }

		public PuffStatus()
		{
			// Every state gets the gray fill except not-pair, which is white.
			BackgroundColorState = new ColorState
			{
				{ STATE_PAIR,Color.FromHex("#FFC7C8CA") },
				{ STATE_NOT_PAIR,Color.White},
				{ STATE_SELECTED,Color.FromHex("#FFC7C8CA")},
				{ STATE_ANIMATE_PAIR,Color.FromHex("#FFC7C8CA")},
				{ STATE_PORCENTAJE,Color.FromHex("#FFC7C8CA")}
			};

			// Only the not-pair branch of painting reads these stroke colors.
			StrokeColorState = new ColorState
			{
				{ STATE_PAIR, Color.Transparent },
				{ STATE_NOT_PAIR,Color.FromHex("#FFC7C8CA") },
				{ STATE_SELECTED,Color.FromHex("#FFC7C8CA")},
				{ STATE_ANIMATE_PAIR,Color.Transparent },
				{ STATE_PORCENTAJE,Color.Transparent }
			};

			// SkiaSharp calls OnTouch only while touch events are enabled.
			EnableTouchEvents = true;
			BackgroundColor = Color.Transparent;
			// Keeps the canvas in physical pixels, which is why every dp size in painting and
			// touch handling is multiplied by App.Screen.Density.
			IgnorePixelScaling = false;

			bitmap = SKBitmap.Decode(ZaldaNex.com.style.MediaApp.Images.Icon_Puff.GetStream());	
			IsImageVisible = true;
		}

		/// <summary>
		/// At most one redraw is queued on the main thread at a time. The loop skips a tick while
		/// isExecute is set, and the main thread clears it after invalidating.
		/// </summary>
		object isExecuteLock = new object();
		bool isExecute = false;

		/// <summary>
		/// Once a move has raised a swipe, later moves are ignored until the next press or release
		/// resets this.
		/// </summary>
		bool swap = false;

		SKPoint startPosition;

		protected override void OnTouch(SKTouchEventArgs e)
		{
			base.OnTouch(e);

			if (IsEnabled)
			{
				switch (e.ActionType)
				{
					case SKTouchAction.Entered:
					case SKTouchAction.Cancelled:
					case SKTouchAction.Exited:
					default:
						break;

					case SKTouchAction.Pressed:
						OnPress?.Invoke(this, EventArgs.Empty);
						startPosition = e.Location;	
						swap = false;
						break;

					case SKTouchAction.Released:

						// Touch locations are in pixels while Width and Height are in dp, so the
						// bounds are scaled. With Width 100 and Density 2, a release counts as a
						// click only for 0 < X < 200. A release on the edge or outside raises
						// OnCancel.
						if (e.Location.X > 0)
						{
							if (e.Location.X < (this.Width * App.Screen.Density))
							{
								if (e.Location.Y > 0)
								{
									if (e.Location.Y < (this.Height * App.Screen.Density))
									{
										//Click
										OnRelease?.Invoke(this, EventArgs.Empty);

										OnClick?.Invoke(this, EventArgs.Empty);
									}
									else
									{
										//Cancel
										OnCancel?.Invoke(this, EventArgs.Empty);
									}
								}
								else
								{
									//Cancel
									OnCancel?.Invoke(this, EventArgs.Empty);
								}
							}
							else
							{
								//Cancel
								OnCancel?.Invoke(this, EventArgs.Empty);
							}
						}
						else
						{
							//Cancel
							OnCancel?.Invoke(this, EventArgs.Empty);
						}
						swap = false;
						break;

					case SKTouchAction.Moved:
						// The horizontal distance is compared in dp. With Density 3, start X 300
						// and current X 235 give 100 and 78.3, a gap of 21.7 over 20, so
						// OnSwapLeft fires.
						if (swap || Math.Abs(startPosition.X / App.Screen.Density - e.Location.X / App.Screen.Density) <= 20)
							break;

						swap = true;
						if (startPosition.X > e.Location.X)
						{
							OnSwapLeft?.Invoke(this, EventArgs.Empty);
						}
						else
						{
							OnSwapRight?.Invoke(this, EventArgs.Empty);
						}
						startPosition = e.Location;
						break;
				}
			}
			// Marking every touch handled, even when disabled, keeps SkiaSharp sending the Moved
			// and Released events that follow a press.
			e.Handled = true;
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			// The property name is compared without regard to case.
			if (propertyName.ToLower() == "state")
			{
				switch (State)
				{
					case STATE_ANIMATE_PAIR:
						{
							// Guards against starting a second loop when the animate state is set
							// again while one is already running.
							if (!animation)
							{
								animation = true;

								// The async lambda runs detached and nothing awaits it. It ends
								// only when another state clears animation, checked after each
								// delay.
								Task.Factory.StartNew(async () =>
								{
									porcentaje = 0;

									while (animation)
									{
										await Task.Delay(100);

										// Adding 0.01 every 100 ms takes about 200 ticks, roughly
										// 20 seconds, for a full 0 to 2 cycle before wrapping to
										// 0.
										porcentaje += 0.01f;
										if (porcentaje > 2)
										{
											porcentaje = 0;
										}

										lock (isExecuteLock)
										{
											// continue returns to the while test, so a tick whose
											// redraw is still pending only delays again.
											if (isExecute)
												continue;
											else
												isExecute = true;
										};


										// InvalidateSurface must run on the UI thread.
										Device.BeginInvokeOnMainThread(() =>
										{
											this.InvalidateSurface();
											isExecute = false;
										});
									}
								});
							}

							break;
						}
					default:
						{
							animation = false;
							break;
						}
				}
			}
			// Any property change redraws, including State moving between non-animated values.
			this.InvalidateSurface();
		}		

		protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
		{
			base.OnPaintSurface(e);

			SKImageInfo info = e.Info;
			SKCanvas canvas = e.Surface.Canvas;

			// The circle fits the canvas minus a 40 dp padding and stays centered. At 300x200 px
			// with Density 2: padding 80, area 220x120, center (150,100), radius 60.
			var padding = 40 * App.Screen.Density;
			float width;
			float height;

			width = (info.Width - padding);
			height = (info.Height - padding);

			float centerX = (width / 2) + (padding / 2); ;
			float centerY = (height / 2) + (padding / 2); ;

			float strokeWidth = 1 * App.Screen.Density;

			float radius = Math.Min(width, height) / 2;

			canvas.Clear();

			using (var paint = new SKPaint
			{
				Style = SKPaintStyle.Fill,
				IsAntialias = true,
				Color = BackgroundColorState.Get(State),
			})
			{
				// The animated wedge starts at 0 degrees (3 o'clock), while the STATE_PORCENTAJE
				// wedge starts at -90 (12 o'clock).
				if (animation)
				{
					var rect = new SKRect(centerX - radius, centerY - radius, centerX + radius, centerY + radius);

					using (SKPath path = new SKPath())
					{
						// MoveTo the center followed by ArcTo without forceMoveTo adds a line to
						// the arc start, and Close joins back to the center, which gives a pie
						// wedge.
						path.MoveTo(centerX, centerY);

						// At or below 1 the sweep grows. Above 1 the start angle and sweep shift
						// together so the end stays at 360. For example, 1.25 gives start 90 and
						// sweep 270.
						if (porcentaje <= 1)
						{
							path.ArcTo(rect, 0, 360 * porcentaje, false);
						}
						else
						{
							path.ArcTo(rect, 360 * (porcentaje - 1), 360 - (360 * (porcentaje - 1)), false);
						}

						path.Close();

						canvas.Save();
						canvas.DrawPath(path, paint);
						canvas.Restore();
					}
				}
				else
				{
					switch (State)
					{
						case STATE_SELECTED:
							{
								// Adds a 2 dp dark ring 8 dp outside the fill. Its outer edge at 9
								// dp beyond the radius stays within the 20 dp of padding on each
								// side.
								canvas.DrawCircle(centerX, centerY, radius + (1 * App.Screen.Density * 8), new SKPaint
								{
									Style = SKPaintStyle.Stroke,
									IsAntialias = true,
									Color = StyleApp.ColorGrayDark.ToSKColor(),
									StrokeWidth = (1 * App.Screen.Density) * 2,
								});

								canvas.DrawCircle(centerX, centerY, radius, paint);
								break;
							}	
						case STATE_NOT_PAIR:
							{
								canvas.DrawCircle(centerX, centerY, radius, paint);

								// Not-pair is the only state drawn with a border.
								using (var borderPaint = new SKPaint
								{
									Style = SKPaintStyle.Stroke,
									IsAntialias = true,
									Color = StrokeColorState.Get(State),
									StrokeWidth = strokeWidth
								})
								{
									canvas.DrawCircle(centerX, centerY, radius, borderPaint);
								}

								break;
							}
						case STATE_PORCENTAJE:
							{
								var rect = new SKRect(centerX - radius, centerY - radius, centerX + radius, centerY + radius);

								using (SKPath path = new SKPath())
								{
									path.MoveTo(centerX, centerY);

									if (porcentaje <= 1)
									{
										path.ArcTo(rect, -90, 360 * porcentaje, false);
									}
									else
									{
										// Above 1 the start angle is measured from 3 o'clock, the
										// same as the animated branch, not from -90.
										path.ArcTo(rect, 360 * (porcentaje - 1), 360 - (360 * (porcentaje - 1)), false);
									}

									path.Close();

									canvas.Save();
									canvas.DrawPath(path, paint);
									canvas.Restore();
								}

								break;
							}

						default:
							{
								canvas.DrawCircle(centerX, centerY, radius, paint);
								break;
							}
					}
				}
			}

			// Stays empty when the image is hidden, so the scaled bitmap below is 0x0.
			SKRect imageRect = new SKRect();

			if (IsImageVisible)
			{
				// AspectFit fits the bitmap into a box 1.25 times the radius wide. With radius 60
				// and a square icon, the result is 75x75 at the origin, and the translate then
				// puts it at the circle center.
				imageRect = SKRect.Create(radius * 1.25f, radius * 1.25f).AspectFit(bitmap.Info.Size);
			}

			// The icon is resized with the triangle filter on every paint into a temporary bitmap
			// that the using block releases.
			using (SKBitmap scaledBitmap = new SKBitmap(Convert.ToInt32(imageRect.Width), Convert.ToInt32(imageRect.Height), bitmap.ColorType, bitmap.AlphaType))
			{
				canvas.Save();
				canvas.Translate(centerX - imageRect.Height / 2, centerY - imageRect.Height / 2);
				bitmap.Resize(scaledBitmap, SKBitmapResizeMethod.Triangle);
				// A zero-size bitmap (image hidden) has no image to draw: SkiaSharp throws on it.
				if (IsImageVisible)
				{
					canvas.DrawBitmap(scaledBitmap, imageRect);
				}
			}
		}

		public void Dispose()
		{
			// Releases the icon decoded in the constructor.
			bitmap.Dispose();
			bitmap = null;
		}
	}

	public class EntryRound : RelativeLayout
	{
		public const string STATE_ENABLE = "enable";
		public const string STATE_DISABLE = "disable";
		public const string STATE_ERROR = "error";

		public static readonly BindableProperty RoundXProperty = BindableProperty.Create(nameof(RoundX), typeof(float), typeof(EntryRound), 30f, BindingMode.TwoWay);
		public static readonly BindableProperty RoundYProperty = BindableProperty.Create(nameof(RoundY), typeof(float), typeof(EntryRound), 30f, BindingMode.TwoWay);
		/// <summary>
		/// A reference-type default is one object shared by every EntryRound that does not assign
		/// its own map, so changes to it affect all of them.
		/// </summary>
		public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(nameof(ButtonColor), typeof(ColorState), typeof(EntryRound), new ColorState { { STATE_ENABLE, Color.White }, { STATE_DISABLE, Color.FromHex("#999999") }, { STATE_ERROR, Color.FromHex("#990000") } }, BindingMode.TwoWay);
		/// <summary>
		/// An empty map, so every state uses the #999999 default.
		/// </summary>
		public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(ColorState), typeof(EntryRound), new ColorState(Color.FromHex("#999999")), BindingMode.TwoWay);
		public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(EntryRound), 2f, BindingMode.TwoWay);
		public static readonly BindableProperty IsErrorProperty = BindableProperty.Create(nameof(IsError), typeof(bool), typeof(EntryRound), false, BindingMode.TwoWay);

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(EntryRound), Color.Black, BindingMode.TwoWay);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(EntryRound), FontAttributes.None, BindingMode.TwoWay);
		/// <summary>
		/// Computed once, when the type's static fields are initialized.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(EntryRound), App.Screen.GetFontSize(14), BindingMode.TwoWay);
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(EntryRound), "", BindingMode.TwoWay);
	
		/// <summary>
		/// Both children are created in the constructor. OnPropertyChanged checks them for null
		/// because base property sets, such as HorizontalOptions, run before they exist.
		/// </summary>
		Entry entry;
		SKCanvasView canvasView;
		public float RoundX
		{
			get
			{
				return (float)GetValue(RoundXProperty);
			}
			set
			{
				SetValue(RoundXProperty, value);
			}
		}

		public float RoundY
		{
			get
			{
				return (float)GetValue(RoundYProperty);
			}
			set
			{
				SetValue(RoundYProperty, value);
			}
		}
		public ColorState ButtonColor
		{
			get
			{
				return (ColorState)GetValue(ButtonColorProperty);
			}
			set
			{
				SetValue(ButtonColorProperty, value);
			}
		}

		public ColorState StrokeColor
		{
			get
			{
				return (ColorState)GetValue(StrokeColorProperty);
			}
			set
			{
				SetValue(StrokeColorProperty, value);
			}
		}
		public float StrokeWidth
		{
			get
			{
				return (float)GetValue(StrokeWidthProperty);
			}
			set
			{
				SetValue(StrokeWidthProperty, value);
			}
		}
	
		/// <summary>
		/// These setters copy values into the entry. Values set through bindings bypass the
		/// setters, which is why OnPropertyChanged copies them as well.
		/// </summary>
		[TypeConverter(typeof(Xamarin.Forms.FontSizeConverter))]
		public double FontSize
		{
			get
			{
				return (double)GetValue(FontSizeProperty);
			}
			set
			{
				SetValue(FontSizeProperty, value);
				entry.FontSize = value;
			}
		}
		public string FontFamily
		{
			get
			{
				return (string)GetValue(FontFamilyProperty);
			}
			set
			{
				SetValue(FontFamilyProperty, value);
				entry.FontFamily = value;
			}
		}

		public Color TextColor
		{
			get
			{
				return (Color)GetValue(TextColorProperty);
			}
			set
			{
				SetValue(TextColorProperty, value);
				entry.TextColor = value;
			}
		}

		public FontAttributes FontAttributes
		{
			get
			{
				return (FontAttributes)GetValue(FontAttributesProperty);
			}
			set
			{
				SetValue(FontAttributesProperty, value);
				entry.FontAttributes = value;
			}
		}

		public bool IsError
		{
			get
			{
				return (bool)GetValue(IsErrorProperty);
			}
			set
			{
				SetValue(IsErrorProperty, value);
			}
		}

		/// <summary>
		/// Key into ButtonColor and StrokeColor, derived from IsEnabled and IsError.
		/// </summary>
		string state = STATE_ENABLE;

		/// <summary>
		/// Pass-through properties are not bindable and trigger no redraw.
		/// </summary>
		public TextAlignment HorizontalTextAlignment
		{
			get
			{
				return entry.HorizontalTextAlignment;
			}
			set
			{
				entry.HorizontalTextAlignment = value;
			}
		}

		public bool IsPassword
		{
			get
			{
				return entry.IsPassword;
			}
			set
			{
				entry.IsPassword = value;
			}
		}

		public string Placeholder
		{
			get
			{
				return entry.Placeholder;
			}
			set
			{
				entry.Placeholder = value;
			}
		}

		public Color PlaceholderColor
		{
			get
			{
				return entry.PlaceholderColor;
			}
			set
			{
				entry.PlaceholderColor = value;
			}
		}

		public string Text
		{
			get
			{
				return entry.Text;
			}
			set
			{
				entry.Text = value;
			}
		}

		public EntryRound()
		{
			HorizontalOptions = LayoutOptions.Start;
			VerticalOptions = LayoutOptions.Center;

			entry = new Entry();
			entry.BackgroundColor = Color.Transparent;
			entry.Margin = new Thickness(10, -5);
			entry.TextColor = TextColor;
			entry.FontAttributes = FontAttributes;
			entry.FontFamily = FontFamily;
			entry.FontSize = FontSize;		
			entry.VerticalOptions = LayoutOptions.Center;		

			canvasView = new SKCanvasView();
			canvasView.PaintSurface += CanvasView_PaintSurface;

			// Both children fill the parent. The canvas is added first so the entry sits on top of
			// it.
			Children.Add(canvasView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
			Children.Add(entry, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));

			BackgroundColor = Color.Transparent;
		}

		private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKImageInfo info = e.Info;
			SKCanvas canvas = e.Surface.Canvas;	
			float strokeWidth = StrokeWidth * App.Screen.Density;
			float rx = RoundX * App.Screen.Density;
			float ry = RoundY * App.Screen.Density;
			// Inset by half the stroke so the stroke is not clipped. With StrokeWidth 2 and
			// Density 3 the stroke is 6 px and the rectangle starts at (3,3), 6 px smaller than
			// the canvas.
			float width = info.Width - strokeWidth;
			float height = info.Height - strokeWidth;
			float top = strokeWidth / 2;
			float left = strokeWidth / 2;

			canvas.Clear();

			var paint = new SKPaint
			{
				Style = SKPaintStyle.Fill,
				IsAntialias = true,
				Color = ButtonColor.Get(state)
			};

			canvas.DrawRoundRect(SKRect.Create(left, top, width, height), rx, ry, paint);

			paint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				IsAntialias = true,
				Color = StrokeColor.Get(state),
				StrokeWidth = strokeWidth
			};
			canvas.DrawRoundRect(SKRect.Create(left, top, width, height), rx, ry, paint);
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName.ToLower().Equals("isenabled"))
			{
				if (entry != null)
				{
					entry.IsEnabled = IsEnabled;
					// Changing IsEnabled sets enable or disable even when IsError is true; error
					// returns only when IsError changes again.
					state = IsEnabled ? STATE_ENABLE : STATE_DISABLE;
				}			
			}

			if (propertyName == IsErrorProperty.PropertyName)
			{
				// Error takes priority over disabled.
				state = IsError ? STATE_ERROR : IsEnabled ? STATE_ENABLE : STATE_DISABLE;
			}

			// Runs on every property change: it pushes the text style to the entry and sets bottom
			// alignment and a 50 height.
			if (entry != null)
			{
				entry.TextColor = TextColor;
				entry.FontAttributes = FontAttributes;
				entry.FontFamily = FontFamily;
				entry.FontSize = FontSize;
				entry.VerticalOptions = LayoutOptions.End;
				VerticalOptions = LayoutOptions.End;
				entry.HeightRequest = 50;
			}

			if (canvasView != null)
			{
				// Redraws after any change so a new state key shows its colors.
				canvasView.InvalidateSurface();
			}
		}
	}
}
