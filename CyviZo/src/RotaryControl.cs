using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Media;

namespace CyviZo
{
	/// <summary>
	/// A custom control which represents a virtual rotary knob or dial. This knob may be constrained to 
	/// have a range of rotation specified by CounterClockwiseMostAngle/ClockwiseMostAngle, or its 
	/// rotation may be unconstrained (in which case being rotated past the 360 degree point will cause
	/// it to be back at 0 degrees). It is also capable of snapping to angles at a specificed interval.
	/// </summary>
	public class RotaryControl : Control
	{
		/// <summary>
		/// SnappedTo* states leave Angle alone. AnimatingTo* states make the Rendering handler
		/// spring Angle toward _desiredTheta. MouseUpAnimatingToSnapAngle also detaches that
		/// handler once the spring settles.
		/// </summary>
		enum RotationState
		{
			AnimatingToSnapAngle,
			AnimatingToPointer,
			SnappedToSnapAngle,
			SnappedToPointer,
			MouseUpAnimatingToSnapAngle
		}

		#region Constructors
		static RotaryControl()
		{
		// Lets the theme style for this type supply the template that provides PART_Dial and
		// PART_Foreground.
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RotaryControl), new FrameworkPropertyMetadata(typeof(RotaryControl)));
		}
		/// <summary>
		/// Nothing special...
		/// </summary>
		public RotaryControl()	{}
		#endregion

		#region Dependency Properties / (Visible) Properties
		/// <summary>
		/// Stiffness of snap magnet's spring
		/// </summary>
		public static readonly DependencyProperty SnapSpringStrengthProperty =
		DependencyProperty.Register("SnapSpringStrength", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(1000.0d));

		/// <summary>
		/// Lower value has spring bounce around for longer, largely oscillating back and forth. A higher
		/// value will cause the effect to "die down" faster. A critically damped value means that the
		/// object will not oscillate back and forth unnaturally at all.
		/// </summary>
		public static readonly DependencyProperty SnapSpringDampingProperty =
		DependencyProperty.Register("SnapSpringDamping", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(17.0d));
		/// <summary>
		/// Value which knob is snapped to.
		/// </summary>
		public static readonly DependencyProperty SnapValueProperty =
		DependencyProperty.Register("SnapValue", typeof(string), typeof(RotaryControl),
		new FrameworkPropertyMetadata(String.Empty));
		/// <summary>
		/// Current angle of this knob
		/// </summary>
		public static readonly DependencyProperty AngleProperty =
		DependencyProperty.Register("Angle", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(0.0d, new PropertyChangedCallback(ThetaChanged),
		new CoerceValueCallback(CoerceTheta)));
		/// <summary>
		/// Specifies whether or not the knob can rotate continuously. If false, the CounterClockwiseMostAngle/
		/// ClockwiseMostAngle properties determine the leftmost/rightmost values of this knob. This is
		/// useful for sliders, buttons etc. Alternatively, if true, everything is the same but the knob
		/// can rotate continously and may exceed the bounds specified by CounterClockwiseMostAngle/
		/// ClockwiseMostAngle.
		/// </summary>
		public static readonly DependencyProperty RotationIsConstrainedProperty =
		DependencyProperty.Register("RotationIsConstrained", typeof(bool), typeof(RotaryControl),
		new FrameworkPropertyMetadata(false));
		/// <summary>
		/// Used in conjunction with ClockwiseMostAngle -- all angles which fit within this range can
		/// be selected by interacting with the knob
		/// </summary>
		public static readonly DependencyProperty CounterClockwiseMostAngleProperty =
		DependencyProperty.Register("CounterClockwiseMostAngle", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(0.0d));
		/// <summary>
		/// Used in conjunction with CounterClockwiseMostAngle -- all angles which fit within this range can
		/// be selected by interacting with the knob
		/// </summary>
		public static readonly DependencyProperty ClockwiseMostAngleProperty =
		DependencyProperty.Register("ClockwiseMostAngle", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(0.0d));
		/// <summary>
		/// Interval at which knob will snap to be acquired. Note that this can be a fraction
		/// of the rotation of the knob if multiple snap intervals are needed. (e.g. setting
		/// this value to 15 degress will cause the knob to snap at $15, $30, $45...$345, $360)
		/// </summary>
		public static readonly DependencyProperty SnapAngleProperty =
		DependencyProperty.Register("SnapAngle", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(30.0d));
		/// <summary>
		/// Represents the distance which the knob can "miss" its snap point, and still be drawn to
		/// it (use higher values are running on slower computers where the pointer might move from
		/// a point in the screen before the control has a chance to catch up)
		/// </summary>
		public static readonly DependencyProperty SnapToValueToleranceProperty =
		DependencyProperty.Register("SnapToValueTolerance", typeof(double), typeof(RotaryControl),
		new FrameworkPropertyMetadata(2.0d));
		/// <summary>
		/// Backing property for CursorAttractsNearestSnap; off by default.
		/// </summary>
		public static readonly DependencyProperty CursorAttractsNearestSnapProperty =
		DependencyProperty.Register("CursorAttractsNearestSnap", typeof(bool), typeof(RotaryControl),
		new FrameworkPropertyMetadata(false));
		/// <summary>
		/// Indicates if the knob and snap into places on the dial, or it will where it pleases.
		/// </summary>
		public static readonly DependencyProperty SnapToSnapAngleProperty =
		DependencyProperty.Register("SnapToSnapAngle", typeof(bool), typeof(RotaryControl),
		new FrameworkPropertyMetadata(true));
		/// <summary>
		/// Indicates if the knob will be animated when moved to a snap point, or it will
		/// snap to the point instantaneously (use when running on slow systems)
		/// </summary>
		public static readonly DependencyProperty RotationIsAnimatedProperty =
		DependencyProperty.Register("RotationIsAnimated", typeof(bool), typeof(RotaryControl),
		new FrameworkPropertyMetadata(true));
		/// <summary>
		/// The strength of this control's magnet's spring: The stiffness of the spring will determine
		/// how fast it expands and contracts
		/// </summary>
		public double SnapSpringStrength
		{
			get { return (double) GetValue(SnapSpringStrengthProperty); }
			set { SetValue(SnapSpringStrengthProperty, value); }
		}
		/// <summary>
		/// The strength of this controls' magnet's spring: The damping of the spring will indicate
		/// how long it bounces around once the object being snapped into place is close to it;
		/// a critically damped value means that the object will not oscillate back and forth while a spring with
		/// a higher or lower value then a critically damped spring will.
		/// </summary>
		public double SnapSpringDamping
		{
			get { return (double) GetValue(SnapSpringDampingProperty); }
			set { SetValue(SnapSpringDampingProperty, value); }
		}
		/// <summary>
		/// Represents string which the knob is snapped to.
		/// </summary>
		public string SnapValue{
			get { return (string) GetValue(SnapValueProperty); }
			set { SetValue(SnapValueProperty, value); }
		}
		/// <summary>
		/// Represents the angle of this knob
		/// </summary>
		public double Angle
		{
			get { return (double) GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}
		/// <summary>
		/// Coercion callback for the angle of this knob; the value is passed through unchanged
		/// </summary>
		/// <param name="d"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		static object CoerceTheta(DependencyObject d, object value)
		{
			RotaryControl c = d as RotaryControl;
			if (c != null)
			{
				double angle = (double) value;
				return angle;
			}
			return null;
		}
		/// <summary>
		/// Value of the current angle of the knob's snap point
		/// </summary>
		double _snapTheta;
		/// <summary>
		/// The angle we want the dial's knob to point to
		/// </summary>
		double _desiredTheta;
		/// <summary>
		/// Indicates how far the dial's angle is offset from the pointer's angle
		/// </summary>
		double _prevTheta2PointerDelta;
		/// <summary>
		/// The angle of the pointer, snapped to by SnapAngle
		/// </summary>
		double _pointerSnapTheta;
		/// <summary>
		/// Returns the SnapValues entry whose slot matches _snapTheta. Slots start at
		/// CounterClockwiseMostAngle and step by SnapAngle: with 0 and 30, a _snapTheta of 60 gives
		/// the third entry. Returns empty when newTheta is not within tolerance of _snapTheta or no
		/// slot matches.
		/// </summary>
		string SnapValueFromSnapAngle(double newTheta)
		{
			if (Math.Abs(DeltaBetween(newTheta, _snapTheta)) < SnapToValueTolerance)
			{
				double counter = CounterClockwiseMostAngle;
				foreach(string x in _snapValues)
				{ 
					if (Math.Abs(DeltaBetween(counter, _snapTheta)) < SnapToValueTolerance)
					{
						return x;
					}
					counter = AddDeltaToTheta(counter, SnapAngle);
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Called when the angle of the dial is changed.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		static void ThetaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RotaryControl c = d as RotaryControl;
			if (c != null && c._dial != null)
			{
				// This only rotates about the dial's middle because OnApplyTemplate sets
				// RenderTransformOrigin to (.5, .5). AngleChanged is raised only while enabled and
				// after the template is applied, with null event args.
				c._dial.RenderTransform = new RotateTransform((double) e.NewValue, 0.5f, 0.5f);
				if (c.IsEnabled && c.AngleChanged != null)
				{
					// fire event handler.
					c.AngleChanged(c, null);
				}
			}
		}
		/// <summary>
		/// This controls current angle as radians
		/// </summary>
		double ThetaAsRadians
		{
			// e.g. 180 degrees gives PI.
			get { return (Angle * System.Math.PI) / 180.0f; }
		}
		/// <summary>
		/// Get and Set the flag which dictates if this controls rotation is constrained between
		/// CounterClockwiseMostAngle and ClockwiseMostAngle, or if it is unconstrained,
		/// therefore allowing it to rotate continuously.
		/// </summary>
		public bool RotationIsConstrained
		{
			get { return (bool) GetValue(RotationIsConstrainedProperty); }
			set { SetValue(RotationIsConstrainedProperty, value); }
		}
		/// <summary>
		/// The most counter-clockwise angle of of this control
		/// </summary>
		public double CounterClockwiseMostAngle
		{
			get { return (double) GetValue(CounterClockwiseMostAngleProperty); }
			set { SetValue(CounterClockwiseMostAngleProperty, value); }
		}
		/// <summary>
		/// The most clockwise angle of this control
		/// </summary>
		public double ClockwiseMostAngle
		{
			get { return (double) GetValue(ClockwiseMostAngleProperty); }
			set { SetValue(ClockwiseMostAngleProperty, value); }
		}
		/// <summary>
		/// Describes the snap interval of this control (e.g. to make the control snap in 30 degree
		/// increments, set this value to 30)
		/// </summary>
		public double SnapAngle
		{
			get { return (double) GetValue(SnapAngleProperty); }
			set { SetValue(SnapAngleProperty, value); }
		}
		/// <summary>
		/// Degrees within which an angle counts as sitting on a snap point.
		/// </summary>
		public double SnapToValueTolerance
		{
			get { return (double) GetValue(SnapToValueToleranceProperty); }
			set { SetValue(SnapToValueToleranceProperty, value); }
		}
		/// <summary>
		/// Indicates if the pointer attracts the nearest snap angle even when knob is near snap
		/// angle point -- this produces the effect of a weird magnet at the snap point.
		/// </summary>
		public bool CursorAttractsNearestSnap
		{
			get { return (bool) GetValue(CursorAttractsNearestSnapProperty); }
			set { SetValue(CursorAttractsNearestSnapProperty, value); }
		}
		/// <summary>
		/// Specifies if the dial will snap to the SnapAngle interval at all, or if it will snap to
		/// wherever the pointer is.
		/// </summary>
		public bool SnapToSnapAngle
		{
			get { return (bool) GetValue(SnapToSnapAngleProperty); }
			set { SetValue(SnapToSnapAngleProperty, value); }
		}
		/// <summary>
		/// Indicates if the dial will animate the snapping motion, or it will instantaneously flick
		/// from point to point.
		/// </summary>
		public bool RotationIsAnimated
		{
			get { return (bool) GetValue(RotationIsAnimatedProperty); }
			set { SetValue(RotationIsAnimatedProperty, value); }
		}

		/// <summary>
		/// Wrapper for the _snapVals collection so it can be accessed from the designer
		/// </summary>
		public StringCollection SnapValues
		{
			get
			{
				return _snapValues;
			}
			set
			{
				_snapValues = value;
			}
		}
		#endregion

		#region Private (Class and Instance) Attributes
		StringCollection _snapValues = new StringCollection();
		RotationState _rotationState = RotationState.SnappedToSnapAngle;
		Stopwatch stopwatch = new Stopwatch();
		/// <summary>
		/// The dial of the control, found in the template as "PART_Dial".
		/// </summary>
		FrameworkElement _dial = null;
		/// <summary>
		/// This widget's foreground, found in the template as "PART_Foreground"; it is made invisible to hit tests
		/// </summary>
		FrameworkElement _foreground = null;
		#endregion

		#region Event Handlers and Processors
		public event EventHandler AngleChanged;
		/// <summary>
		/// Called when control is being initialized by a stylesheet or by the user.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Until this runs _dial is null, so ThetaChanged neither rotates the dial nor raises
			// AngleChanged.
			_dial = Template.FindName("PART_Dial", this) as FrameworkElement;
			if (_dial != null)
			{
				_dial.RenderTransformOrigin = new Point(.5f, .5f);
				_dial.MouseLeftButtonDown += new MouseButtonEventHandler(dial_MouseLeftButtonDown);
			}
			_foreground = Template.FindName("PART_Foreground", this) as FrameworkElement;
			if (_foreground != null)
			{
				// Lets mouse presses fall through the foreground to the dial beneath it, which is
				// where dragging starts.
				_foreground.IsHitTestVisible = false;
			}
			// Starts the drag and spring state from the current Angle so the first press does not
			// pull the knob elsewhere.
			_snapTheta = _desiredTheta = Angle;
			CoerceTheta(this, Angle);
			if (_dial != null)
			{
				_dial.RenderTransform = new RotateTransform(Angle, .5f, .5f);
			}	
		}
		/// <summary>
		/// Callback when left mouse button is pressed when dial has focus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void dial_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if(IsEnabled)
			{
			// Detach before re-attaching at the end, so a second press never leaves the Rendering
			// handler subscribed twice.
			CompositionTarget.Rendering -= CompositionTarget_Rendering;
			_rotationState = RotationState.SnappedToSnapAngle;
			// The Rendering handler reads the stopwatch only in animating states, and those are
			// entered only through BeginAnimation, which creates a new one.
			stopwatch = null;
			_snapTheta = Angle;
			double pot = CalculatePointerThetaInDegrees(e.GetPosition(this));
			// next closest right snap angle
			double newPot = pot - (pot % SnapAngle);
			if (pot % SnapAngle > SnapAngle / 2)
			{
				newPot = newPot + SnapAngle == 360 ? 0 : newPot + SnapAngle;
			}
			if (!SnapToSnapAngle)
			{
				newPot = pot;
			}
			// The knob keeps its offset from the pointer, so pressing does not make it jump under
			// the pointer; OnMouseMove only applies changes in this offset.
			_prevTheta2PointerDelta = DeltaBetween(newPot, _snapTheta);
			// Capture keeps moves and the button release coming to this control while the pointer
			// leaves the dial.
			CaptureMouse();
			CompositionTarget.Rendering += CompositionTarget_Rendering;
			}
		}
		#endregion

		#region Angle Calculations
		/// <summary>
		/// Determiens the delta between theta1 and theta2 -- the result signifies the rotational direction
		/// </summary>
		/// <param name="theta1">Angle 1</param>
		/// <param name="theta2">Angle 2</param>
		/// <returns></returns>
		static double DeltaBetween(double theta1, double theta2)
		{
			// Inputs are folded into (-180, 180], so they should lie within one turn either side
			// of 0. The result is the signed shortest turn from theta2 to theta1; positive means
			// theta1 is clockwise of theta2. e.g. (10, 350) gives 20 and (170, 190) gives -20.
			if (theta1 < 0)
			{
				theta1 += 360;
			}
			if (theta2 < 0)
			{
				theta2 += 360;
			}
			double m1 = theta1 < 180 ? theta1 : theta1 - 360;
			double m2 = theta2 < 180 ? theta2 : theta2 - 360;
			double delta = 0;
			if (Math.Sign(m1) == Math.Sign(m2))
			{
				delta = m1 - m2;
			}
			else if (m1 == 0)
			{
				delta = -m2;
			}
			else if (m2 == 0)
			{
				delta = m1;
			}
			else
			{ //  > 180 difference
				// The signs differ, so the short way round may cross 180; subtracting 360 takes
				// the shorter arc.
				delta = Math.Abs(m1) + Math.Abs(m2);
				int sign = 1;
				if (m2 > m1)
				{
					sign = -1;
				}
				if (delta > 180)
				{
					delta -= 360;
				}
				delta *= sign;
			}
			return delta;
		}
		/// <summary>
		/// Best-effort implementation of converting an X/Y coordinate into an angle.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		double CalculatePointerThetaInDegrees(Point pt)
		{
			// Gives degrees clockwise from straight up, in [0, 360); dy is flipped because screen
			// Y grows downward. e.g. dx 10, dy 10 gives 45; dx -10, dy -10 gives 225.
			double centerX = ActualWidth / 2;
			double centerY = ActualHeight / 2;
			double dx = (pt.X - centerX);
			double dy = (centerY - pt.Y);
			// A component closer to the centre than offlimits becomes +1 or -1 pixel, or +1 when
			// exactly zero, so dx / dy never divides by zero.
			if (Math.Abs(dx) < offlimits)
			{
				dx = offlimits * Math.Sign(dx) == 0 ? 1 : Math.Sign(dx);
			}
			if (Math.Abs(dy) < offlimits)
			{
				dy = offlimits * Math.Sign(dy) == 0 ? 1 : Math.Sign(dy);
			}
			double tan = Math.Atan(dx / dy);
			if (dy < 0)
			{
				// Atan only covers the upper half-plane; adding PI moves points below the centre
				// to 90 to 270 degrees.
				tan += Math.PI;
			}
			double theta = (tan * 180.0f) / Math.PI;
			if (theta < 0)
			{
				theta += 360;
			}
			return theta;
		}
		#endregion

		#region Mouse event hooks
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (IsEnabled)
			{
				if (IsMouseCaptured)
				{
					// Springs the knob to the last position the drag reached. The Rendering
					// handler detaches itself once this animation settles.
					BeginAnimation(_snapTheta, RotationState.MouseUpAnimatingToSnapAngle);
					ReleaseMouseCapture();
				}
			}
		}
		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			// A drag that loses its capture without a button-up ends as a released one, so the
			// Rendering handler still detaches.
			if (_rotationState != RotationState.MouseUpAnimatingToSnapAngle)
			{
				BeginAnimation(_snapTheta, RotationState.MouseUpAnimatingToSnapAngle);
			}
		}
		#endregion

		#region Spring Stuffs
		double angularVelocity;
		TimeSpan prevTime;
		private void BeginAnimation(double desiredTheta, RotationState rotationState)
		{
			_desiredTheta = desiredTheta;
			_rotationState = rotationState;
			// Zeroing prevTime makes the first frame's step the time since this call.
			prevTime = TimeSpan.Zero;
			angularVelocity = .1f;
			stopwatch = new Stopwatch();
			stopwatch.Start();
		}
		private void StopAnimation(double desiredTheta, RotationState rotationState)
		{
			_desiredTheta = desiredTheta;
			_rotationState = rotationState;
			stopwatch = null;
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (IsEnabled)
			{
				if (IsMouseCaptured)
				{
					double oldSnapTheta = _snapTheta;
					double pot = CalculatePointerThetaInDegrees(e.GetPosition(this));
					// next closest snap angle.
					_pointerSnapTheta = pot - (pot % SnapAngle);
					// Signed distance of the pointer from its nearest snap angle, within half a
					// SnapAngle either way.
					double secondaryPointerThetaDelta = pot % SnapAngle;
					if (pot % SnapAngle > SnapAngle / 2)
					{
						_pointerSnapTheta = _pointerSnapTheta + SnapAngle == 360 ? 0 : _pointerSnapTheta + SnapAngle;
						secondaryPointerThetaDelta -= SnapAngle;
					}
					if (!SnapToSnapAngle)
					{
						_pointerSnapTheta = pot;
					}
                    double newThetaToPointerDelta = DeltaBetween(_pointerSnapTheta, _snapTheta);
                    double thetaDelta = newThetaToPointerDelta - _prevTheta2PointerDelta;
					_snapTheta = AddDeltaToTheta(_snapTheta, thetaDelta);
					// Within a third of SnapAngle of a snap point (10 degrees for 30) the knob is
					// held at the snap point; beyond that it follows the pointer.
					if (SnapToSnapAngle && Math.Abs(secondaryPointerThetaDelta) < SnapAngle / 3)
					{
						if (_rotationState == RotationState.SnappedToPointer
							|| _rotationState == RotationState.AnimatingToPointer)
						{
							BeginAnimation(oldSnapTheta, RotationState.AnimatingToSnapAngle);
						}
						else if (CursorAttractsNearestSnap
							&& _rotationState != RotationState.AnimatingToSnapAngle)
						{
							// Leans the knob slightly toward the pointer: 9 degrees past the snap
							// point gives log10(10) = 1 degree.
							_desiredTheta = oldSnapTheta + (Math.Log10(Math.Abs(secondaryPointerThetaDelta) + 1)
								* Math.Sign(secondaryPointerThetaDelta));
						}
					}
					else
					{
						// oldSnapTheta still holds the position before this move; it becomes the
						// target that follows the pointer.
						oldSnapTheta = AddDeltaToTheta(oldSnapTheta, thetaDelta + (CursorAttractsNearestSnap
							&& SnapToSnapAngle ? secondaryPointerThetaDelta : 0));
						if (_rotationState == RotationState.SnappedToSnapAngle
							|| _rotationState == RotationState.AnimatingToSnapAngle)
						{
							BeginAnimation(oldSnapTheta, RotationState.AnimatingToPointer);
						}
						else
						{
							_desiredTheta = oldSnapTheta;
						}
					}

					// Stored for the next move, which applies only the change in this offset.
					_prevTheta2PointerDelta = DeltaBetween(_pointerSnapTheta, _snapTheta);
				}
			}
		}
		double AddDeltaToTheta(double theta, double delta)
		{
			double _newSnapTheta = theta + delta;
			// clamp between 0 and 360
			_newSnapTheta %= 360;
			for (; _newSnapTheta < 0; _newSnapTheta += 360) { } // haah.. negative values wont work!
			if (RotationIsConstrained)
			{
				double counter = CounterClockwiseMostAngle;
				counter %= 360;
				for (; counter < 0; counter += 360) { } // haah.. negative values wont work!
				double clock = ClockwiseMostAngle;
				clock %= 360;
				for (; clock < 0; clock += 360) { } // haah.. negative values wont work!
				// && binds tighter than ||. If counter is anticlockwise of clock by under 180, the
				// angle is outside when it lies before counter or after clock; otherwise only when
				// both hold. Equal ends clamp nothing. e.g. counter 300, clock 60: 90 is outside
				// and nearer 60, so it becomes 60.
				if (DeltaBetween(counter, clock) < 0 && (DeltaBetween(_newSnapTheta, counter) < 0 ||
					DeltaBetween(_newSnapTheta, clock) > 0) || DeltaBetween(counter, clock) > 0 &&
					DeltaBetween(_newSnapTheta, counter) < 0 && DeltaBetween(_newSnapTheta, clock) > 0)
				{
					if (Math.Abs(DeltaBetween(_newSnapTheta, counter)) < Math.Abs(DeltaBetween(_newSnapTheta, clock)))
					{
						_newSnapTheta = counter;
					}
					else
					{
						_newSnapTheta = clock;
					}
				}
			}
			return _newSnapTheta;
		}

		void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			if (RotationIsAnimated)
			{
				if (_rotationState == RotationState.AnimatingToSnapAngle
					|| _rotationState == RotationState.AnimatingToPointer
					|| _rotationState == RotationState.MouseUpAnimatingToSnapAngle)
				{
					double delta = DeltaBetween(Angle, _desiredTheta);
					TimeSpan now = stopwatch.Elapsed;
					double deltaTime = (now - prevTime).TotalSeconds;
					if (deltaTime < 0)
					{
						return;
					}
					prevTime = now;
					// Damped spring on the distance to _desiredTheta. With the defaults (1000, 17)
					// damping is below the critical 2 * sqrt(1000), about 63, so the knob
					// overshoots and oscillates before settling.
					double angularAccerlation = -SnapSpringStrength * delta
						- SnapSpringDamping * angularVelocity;
					angularVelocity += angularAccerlation * deltaTime;
					// Folded into [0, 360), so a knob turned past a full turn is back at 0 and
					// DeltaBetween gets angles within one turn.
					Angle = ((Angle + angularVelocity * deltaTime + .5f * angularAccerlation * deltaTime * deltaTime) % 360 + 360) % 360;
					// Settles at 0.01 degrees per second. During a drag the handler stays
					// attached, so the next move can restart an animation.
					if (Math.Abs(angularVelocity) < .01f)
					{
						if (_rotationState == RotationState.MouseUpAnimatingToSnapAngle)
						{
							CompositionTarget.Rendering -= CompositionTarget_Rendering;
						}
						_rotationState = RotationState.SnappedToSnapAngle;
						stopwatch = null;
					}
				}
			}
			else if (_rotationState != RotationState.SnappedToSnapAngle)
			{
				// Unanimated, the knob jumps straight to its target; a released knob detaches the
				// handler at once.
				Angle = _desiredTheta;
				if (_rotationState == RotationState.MouseUpAnimatingToSnapAngle)
				{
					CompositionTarget.Rendering -= CompositionTarget_Rendering;
					_rotationState = RotationState.SnappedToSnapAngle;
				}
			}
		}
		#endregion

		#region Constants
		/// <summary>
		/// Distance in pixels from the centre below which a pointer component is replaced.
		/// </summary>
		const double offlimits = 0.001f;
		#endregion
	}
}
