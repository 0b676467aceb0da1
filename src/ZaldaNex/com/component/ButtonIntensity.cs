/*
 * Draws a row of adjacent segments with SkiaSharp, one per string in Elements, with rounded outer
 * ends, and lets a tap pick one of them. Every segment up to the picked index takes the "selected"
 * color set, so the row fills from the left like a level gauge. OnTouch turns the finger's X into
 * a segment index, using the cx and cellW that the last OnPaintSurface left behind. It moves the
 * shared state field through down, tap and up, and on a release inside the control commits
 * IndexSelected and raises OnClick. OnPropertyChanged ties the disable look to IsEnabled.
 */
using System;
using System.Threading.Tasks;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;
using static ZaldaNex.com.layout.App;
using static ZaldaNex.com.style.StyleApp;

namespace ZaldaNex.com.component{
    public class ButtonIntensity : SKCanvasView{
		
		/// <summary>
		/// These strings are the keys used with ColorState.Get and the values the state field
		/// takes.
		/// </summary>
		public const string STATE_UP = "up";
		public const string STATE_DOWN = "down";
		public const string STATE_DISABLE = "disable";
		public const string STATE_TAP = "tap";
		
		public event EventHandler OnClick;
		
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(ColorState), typeof(ButtonIntensity), new ColorState(Color.Black));
		/// <summary>
		/// Default unselected fill colors, one for each interaction state.
		/// </summary>
		public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(nameof(ButtonColor), typeof(ColorState), typeof(ButtonIntensity), new ColorState(){
			{ STATE_UP , Color.White},
			{ STATE_DOWN , Color.FromHex("#666666")},
			{ STATE_TAP , Color.FromHex("#333333") },
			{ STATE_DISABLE , Color.FromHex("#999999") }
		});
		public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(ColorState), typeof(ButtonIntensity), new ColorState(ColorDisabled));
		
		public static readonly BindableProperty TextColorSelectedProperty = BindableProperty.Create(nameof(TextColorSelected), typeof(ColorState), typeof(ButtonIntensity), new ColorState(Color.Black));
		/// <summary>
		/// Default selected fill colors; only the up color differs from the unselected set, so
		/// selected segments at rest read gray.
		/// </summary>
		public static readonly BindableProperty ButtonColorSelectedProperty = BindableProperty.Create(nameof(ButtonColorSelected), typeof(ColorState), typeof(ButtonIntensity), new ColorState(){
			{ STATE_UP , Color.FromHex("#999999") },
			{ STATE_DOWN , Color.FromHex("#666666") },
			{ STATE_TAP , Color.FromHex("#333333") },
			{ STATE_DISABLE , Color.FromHex("#999999") }
		});
		public static readonly BindableProperty StrokeColorSelectedProperty = BindableProperty.Create(nameof(StrokeColorSelected), typeof(ColorState), typeof(ButtonIntensity), new ColorState(ColorDisabled));
		
		/// <summary>
		/// StrokeWidth is given in device-independent units and multiplied by Screen.Density when
		/// painting.
		/// </summary>
		public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float),typeof(ButtonIntensity),2.0f);
		public static readonly BindableProperty ElementsProperty = BindableProperty.Create(nameof(Elements), typeof(string[]),typeof(ButtonIntensity),new string[]{});
		
		public static readonly BindableProperty TypefaceProperty =  BindableProperty.Create(nameof(Typeface), typeof(SKTypeface),typeof(ButtonIntensity),null);
		/// <summary>
		/// FontSize is also scaled by Screen.Density when painting.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty =  BindableProperty.Create(nameof(FontSize), typeof(float),typeof(ButtonIntensity),Screen.GetFontSizeF(16));
		
		public ColorState ButtonColor{
    		get{
    			return (ColorState)GetValue(ButtonColorProperty);
    		}
    		set{
    			SetValue(ButtonColorProperty, value);
    			InvalidateSurface();
    		}
		}
		
		public ColorState StrokeColor{
    		get{
    			return (ColorState)GetValue(StrokeColorProperty);
    		}
    		set{
    			SetValue(StrokeColorProperty, value);
    			InvalidateSurface();
    		}
		}
		
		public ColorState ButtonColorSelected{
    		get{
    			return (ColorState)GetValue(ButtonColorSelectedProperty);
    		}
    		set{
    			SetValue(ButtonColorSelectedProperty, value);
    			InvalidateSurface();
    		}
		}
		
		public ColorState StrokeColorSelected{
    		get{
    			return (ColorState)GetValue(StrokeColorSelectedProperty);
    		}
    		set{
    			SetValue(StrokeColorSelectedProperty, value);
    			InvalidateSurface();
    		}
		}
		
		public float StrokeWidth{
    		get{
    			return (float)GetValue(StrokeWidthProperty);
    		}
    		set{
    			SetValue(StrokeWidthProperty, value);
    		}
		}
		
		public string[] Elements{
    		get{
    			return (string[])GetValue(ElementsProperty);
    		}
    		set{
    			SetValue(ElementsProperty, value);
    		}
		}
		
		public ColorState TextColor{
    		get{
    			return (ColorState)GetValue(TextColorProperty);
    		}
    		set{
    			SetValue(TextColorProperty, value);
    			InvalidateSurface();
    		}
		}
		
		public ColorState TextColorSelected{
    		get{
    			return (ColorState)GetValue(TextColorSelectedProperty);
    		}
    		set{
    			SetValue(TextColorSelectedProperty, value);
    			InvalidateSurface();
    		}
		}
		
		public SKTypeface Typeface{
    		get{
    			return (SKTypeface)GetValue(TypefaceProperty);
    		}
    		set{
    			SetValue(TypefaceProperty, value);
    		}
		}
		
		[TypeConverter(typeof(FontSizeConverter))]
		public float FontSize{
    		get{
    			return (float)GetValue(FontSizeProperty);
    		}
    		set{
    			SetValue(FontSizeProperty, value);
    		}
		}
		
		/// <summary>
		/// These hold the left inset and the segment width in pixels; each paint rewrites them and
		/// OnTouch reads them to find the segment under the finger.
		/// </summary>
		private float cx,cellW;
		
		/// <summary>
		/// -1 selects nothing, because p&lt;=IndexSelected is then false for every segment.
		/// </summary>
		private int _IndexSelected = -1;
		
		public int IndexSelected {
			get {
				return _IndexSelected;
			}
			set {
				_IndexSelected = value;
			    InvalidateSurface();
			}
		}
		
		/// <summary>
		/// This is the segment under the finger in the latest touch event; only this segment is
		/// drawn with the current state, and the rest are drawn as up.
		/// </summary>
		private int IndexSelect = -1;
		
		/// <summary>
		/// OnTouch, the tap timer callback and OnPropertyChanged all read and write this value.
		/// </summary>
		private string state = STATE_UP;
		
        public ButtonIntensity(){
			// OnTouch only runs with this set.
			EnableTouchEvents = true;
			BackgroundColor = Color.Transparent;
			IgnorePixelScaling = false;
		}
		
		private void setStateTap(){
			state = STATE_TAP;
        	InvalidateSurface();
        	
        	// The tap look is held for 300 ms, then reset on the main thread because
        	// InvalidateSurface must run there. A later press or disable inside that window keeps
        	// its state.
        	Task.Factory.StartNew(()=>{
				Task.Delay(300).ContinueWith(t => {
					Device.BeginInvokeOnMainThread(()=>{
						if(state==STATE_TAP) setStateUp();
					});
				});
			});
			
        	OnClick?.Invoke(this,EventArgs.Empty);
        }
        
        private void setStateDown(){
			state = STATE_DOWN;
        	InvalidateSurface();
        }
        
        private void setStateUp(){
			state = STATE_UP;
        	InvalidateSurface();
        }
        
        private void setStateDisable(){
			state = STATE_DISABLE;
        	InvalidateSurface();
        }
        
		protected override void OnTouch(SKTouchEventArgs e){
			base.OnTouch(e);
			
			if(IsEnabled){
    			// Example: a 302 px surface with a 2 px stroke gives cx=1 and, with 3 elements,
    			// cellW=100; X=150 gives floor(1.49)=1, and X=0.5 gives -1, which the release
    			// clamps to 0.
    			IndexSelect=Convert.ToInt32(Math.Floor((e.Location.X-cx)/cellW));
				switch(e.ActionType){
        			case SKTouchAction.Entered:
        				break;
        			case SKTouchAction.Pressed:
        				setStateDown();
        				break;
        			case SKTouchAction.Moved:
        				// The bounds test compares Location with Width and Height multiplied by
        				// Screen.Density, so it treats Location as pixels; a move inside the
        				// control redraws to follow IndexSelect.
        				if(e.Location.X>0 && e.Location.X<Width*Screen.Density && e.Location.Y>0 && e.Location.Y<Height*Screen.Density){
	        				InvalidateSurface();
        				}
        				break;
        			case SKTouchAction.Released:
        				if(e.Location.X>0 && e.Location.X<Width*Screen.Density && e.Location.Y>0 && e.Location.Y<Height*Screen.Density){
	        			   // A release inside the control commits the index under the finger, the
	        			   // edge strips taking the first or last segment, before the tap look and
	        			   // the click event.
	        			   IndexSelected=Math.Min(Math.Max(IndexSelect,0),Elements.Length-1);
	        			   setStateTap();
        				}else{
	        				// A release outside the control only restores the up look, keeping the
	        				// old selection and raising no OnClick.
	        				setStateUp();
        				}
        				break;
        			case SKTouchAction.Cancelled:
        				setStateUp();
        				break;
        			case SKTouchAction.Exited:
        				break;
        			default:
        				break;
				}
			}else{
				// On a disabled control, any touch just forces the disable look.
				setStateDisable();
			}
			
			// Handled is set in every case so the view keeps receiving the rest of the gesture.
			e.Handled = true;
		}
		/// <summary>
		/// This runs after every bindable property change, including IsEnabled, and swaps between
		/// disable and up. It also gives StrokeWidth, Elements, Typeface and FontSize their redraw,
		/// since their setters don't call InvalidateSurface.
		/// </summary>
		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null){
			base.OnPropertyChanged(propertyName);
			if(!IsEnabled){
				state = STATE_DISABLE;
			}else if(state==STATE_DISABLE){
				state = STATE_UP;
			}
			InvalidateSurface();
		}
		
		protected override void OnPaintSurface(SKPaintSurfaceEventArgs e){
			base.OnPaintSurface(e);
			
			var info = e.Info;
			var surface = e.Surface;
			var canvas = surface.Canvas;
			
    		float stroke = StrokeWidth*Screen.Density;
    		
            // One stroke width is taken off each dimension and half of it is used as the inset, so
            // the border's outer half stays on the surface.
            float w = info.Width - stroke;
            float h = info.Height - stroke;
    		
			    		
			cx = stroke/2;
			var cy = stroke/2;
			
			// With the example above, w=300 across 3 elements gives cellW=100, and the segments
			// start at x=1, 101 and 201.
			cellW = w/Elements.Length;			
			
            
			canvas.Clear();
			
			for(int p = 0; p < Elements.Length; p++){
			
				
				var x = cx + cellW*p;
				// Example: with IndexSelected=1 and the finger down on segment 2, segments 0 and 1
				// use the selected colors for up, and segment 2 uses the unselected colors for
				// down.
				var segmentState = (IndexSelect==p)?state:STATE_UP;
			    using(SKPaint fillPaint =new SKPaint {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = (p<=IndexSelected)?ButtonColorSelected.Get(segmentState):ButtonColor.Get(segmentState)
				})
				using(SKPaint stroker =new SKPaint {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = (p<=IndexSelected)?StrokeColorSelected.Get(segmentState):StrokeColor.Get(segmentState),
                    StrokeWidth = stroke
				})
				using (var path = new SKPath()){
				    
			    	// The first segment runs from its top right corner down, then left along the
			    	// bottom to h/2 from its left edge, and a cubic through both left corners
			    	// rounds it back to the top; Close adds the top edge. With a single element,
			    	// only this branch runs, so just the left end is rounded.
			    	if(p==0){
			           	
						path.MoveTo(x+cellW, cy);
						path.LineTo(x+cellW, cy + h);
						path.LineTo(x + h/2, cy + h);
						path.CubicTo(
			            new SKPoint(x, cy+ h),
			            new SKPoint(x, cy),
			            new SKPoint(x+h/2, cy));
			            
			        }else if(p==Elements.Length-1){
						
						// The last segment mirrors the first: straight left edge, rounded right
						// end.
						path.MoveTo(x, cy+h);
						path.LineTo(x,cy);
						path.LineTo(x+ cellW-h/2,cy);
						path.CubicTo(
			            new SKPoint(x+cellW, cy),
			            new SKPoint(x+cellW, cy+ h),
			            new SKPoint(x+cellW-h/2, cy+h));
			            
			        }else{
						// Middle segments are plain rectangles, and their shared edges are stroked
						// by both neighbours.
						path.MoveTo(x, cy);
						path.LineTo(x+cellW, cy);
						path.LineTo(x+cellW, cy + h);
						path.LineTo(x, cy + h);
			        }
		        
					path.Close();
					canvas.Save();
					// The fill is drawn before the stroke so the border stays on top.
					canvas.DrawPath(path, fillPaint);
					canvas.Restore();
					
					//Border
					canvas.Save();
					canvas.DrawPath(path, stroker);
					canvas.Restore();

				}
				
				using(SKPaint fontPaint = new SKPaint {
				    Style = SKPaintStyle.Fill,
		            IsAntialias = true,
		            Color = (p<=IndexSelected)?TextColorSelected.Get(segmentState):TextColor.Get(segmentState),
		            TextSize = FontSize*Screen.Density,
		            Typeface = Typeface
				}){
		            SKRect bounds = new SKRect();
					fontPaint.MeasureText(Elements[p], ref bounds);
		            // MeasureText gives bounds relative to the text origin, so subtracting MidX
		            // and MidY centres the glyphs in the cell; for example, bounds of 0..40 wide
		            // and -12..0 tall in a 100 px cell at x=1 put the origin at x=31,
		            // y=height/2+6.
		            float xText = x + cellW/2 - bounds.MidX;
		            float yText = info.Height/2 - bounds.MidY;
					canvas.DrawText(Elements[p], xText, yText, fontPaint);
				}
			}

		}
	}
}
