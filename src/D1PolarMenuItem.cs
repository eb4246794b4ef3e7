namespace ZensaVel
{
	using System;
	using System.Windows;
	using System.Threading;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	/// <summary>
	/// Button drawn as one ring segment. The owning panel sets the radii, angles and size, then
	/// calls initPoints. The computed properties below are filled only by initPoints or
	/// initPointsUsingInnerAndOuterRadius.
	/// </summary>
	public class D1PolarMenuItem : Button
	{

		#region Variables and Dependency properties
		

		private Timer tooltipTimer;

		/// <summary>
		/// P1 to P4 are the segment corners: P1 outer right, P2 outer left, P3 inner left, P4 inner
		/// right. Only P1 binds two-way by default and invalidates rendering when changed.
		/// </summary>
		public static readonly DependencyProperty P1Property =
			DependencyProperty.Register("P1", typeof(System.Windows.Point),
			typeof(D1PolarMenuItem),
			new FrameworkPropertyMetadata(new System.Windows.Point(0.0, 0.0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
		);
		public static readonly DependencyProperty P2Property =
			DependencyProperty.Register("P2", typeof(System.Windows.Point),
			typeof(D1PolarMenuItem));
		public static readonly DependencyProperty P3Property =
			DependencyProperty.Register("P3", typeof(System.Windows.Point),
			typeof(D1PolarMenuItem));
		public static readonly DependencyProperty P4Property =
			DependencyProperty.Register("P4", typeof(System.Windows.Point),
			typeof(D1PolarMenuItem));

		public static readonly DependencyProperty IconPosProperty =
			DependencyProperty.Register("IconPos", typeof(System.Windows.Point),
			typeof(D1PolarMenuItem));
		public static readonly DependencyProperty IconSizeProperty =
			DependencyProperty.Register("IconSize", typeof(System.Windows.Size),
			typeof(D1PolarMenuItem));

		// radii
		public static readonly DependencyProperty InnerRadiusProperty =
			DependencyProperty.Register("InnerRadius", typeof(double),
			typeof(D1PolarMenuItem));
		public static readonly DependencyProperty OuterRadiusProperty =
			DependencyProperty.Register("OuterRadius", typeof(double),
			typeof(D1PolarMenuItem));
		public static readonly DependencyProperty CenterRadiusProperty =
			DependencyProperty.Register("CenterRadius", typeof(double),
			typeof(D1PolarMenuItem));

		public static readonly DependencyProperty OuterArcSizeProperty =
			DependencyProperty.Register("OuterArcSize", typeof(System.Windows.Size),
			typeof(D1PolarMenuItem));
		public static readonly DependencyProperty InnerArcSizeProperty =
			DependencyProperty.Register("InnerArcSize", typeof(System.Windows.Size),
			typeof(D1PolarMenuItem));

		#endregion Variables and Dependency properties

		#region Constructors
		/// <summary>
		/// The template is loaded once here and shared by every instance, and the instance
		/// constructor assigns it directly.
		/// </summary>
		static D1PolarMenuItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(D1PolarMenuItem), new FrameworkPropertyMetadata(typeof(D1PolarMenuItem)));
			// time to grab our control template

			ResourceDictionary rsd = new ResourceDictionary();
			rsd.Source = new Uri("/sources/PolarMenus/D1PolarMenuTemplates.xaml", UriKind.Relative);
			myTemplate = rsd["D1PolarMenuItemTemplate"] as ControlTemplate;


		}


		public D1PolarMenuItem() : base()
		{
			this.Template = myTemplate;
			
		}
		#endregion Constructors

		#region PolarMenuItem Properties
		/// <summary>
		/// Angles are in degrees. A positive angle turns clockwise on screen because the WPF y axis
		/// points down.
		/// </summary>
		public double WidthAngle { get; set; }
		public double RotationAngle { get; set; }
		public Size InnerArcSize
		{
			get { return (Size)GetValue(InnerArcSizeProperty); }
			set { SetValue(InnerArcSizeProperty, value); }
		}
		public Size OuterArcSize
		{
			get { return (Size)GetValue(OuterArcSizeProperty); }
			set { SetValue(OuterArcSizeProperty, value); }
		}

		public Size IconSize
		{
			get { return (Size)GetValue(IconSizeProperty); }
			set { SetValue(IconSizeProperty, value); }
		}
		#endregion PolarMenuItem Properties

		#region D1PolarMenuItem Functions
		//This function is for dynamically 
		//initializing the description points. 
		//The assumption is there is no
		//initialization for margins.
		//the user must must take the original polar menu
		//and set margins before calling the function.
		//Otherwise there is potential for an overlap effect.
		public void initPointsUsingInnerAndOuterRadius()
		{
			// The ring center is the origin here, so the top of the ring lies at y = -OuterRadius.
			// Margin.Top pulls the outer edge inward.
			Point pointTemp = new Point(0,(-1 * OuterRadius + this.Margin.Top));
			double articulationRadius = (OuterRadius + InnerRadius) / 2.0;
			// A side margin becomes an angle at the mid radius. For example, Margin.Left 5 with a
			// mid radius of 50 gives atan(0.1), about 5.7 degrees, trimmed from that side.
			double leftMarginIncrement = (Math.Atan((1.0 * this.Margin.Left) / ((1.0 * articulationRadius))) * 180.0 / Math.PI);
			double rightMarginIncrement = (Math.Atan((1.0 * this.Margin.Right) / ((1.0 * articulationRadius))) * 180.0 / Math.PI);
			RotateTransform rotation = new RotateTransform(WidthAngle/2.0 + RotationAngle - rightMarginIncrement, 0, 0);
			if (rotation.CanFreeze) rotation.Freeze();
			this.P1 = rotation.Transform(pointTemp);

			pointTemp = new Point(0, (-1 * OuterRadius + this.Margin.Top));
			rotation = new RotateTransform( -WidthAngle / 2.0 + leftMarginIncrement + RotationAngle, 0, 0);
			if (rotation.CanFreeze) rotation.Freeze();
			this.P2 = rotation.Transform(pointTemp);

			pointTemp = new Point(0, (-1 * InnerRadius - this.Margin.Bottom));
			if (rotation.CanFreeze) rotation.Freeze();
			rotation = new RotateTransform(-WidthAngle / 2.0 + leftMarginIncrement + RotationAngle, 0, 0);
			this.P3 = rotation.Transform(pointTemp);

			pointTemp = new Point(0, (-1 * InnerRadius - this.Margin.Bottom));
			rotation = new RotateTransform(WidthAngle / 2.0 - rightMarginIncrement + RotationAngle, 0, 0);
			if (rotation.CanFreeze) rotation.Freeze();
			this.P4 = rotation.Transform(pointTemp);

			// The icon edge is the ring thickness less the vertical margins and padding.
			double iconSize = (OuterRadius - this.Margin.Top) - InnerRadius - this.Margin.Bottom - (this.Padding.Top + this.Padding.Bottom);
			this.IconSize = new Size(iconSize, iconSize);

			double posRadius = articulationRadius;
			pointTemp = new Point(0, -1 * posRadius);
			rotation = new RotateTransform(RotationAngle, 0, 0);
			if (rotation.CanFreeze) rotation.Freeze();
			pointTemp = rotation.Transform(pointTemp);
			pointTemp.X -= this.IconSize.Width / 2.0;
			pointTemp.Y -= this.IconSize.Height / 2.0;
			this.IconPos = pointTemp;
			this.OuterArcSize = new Size(this.OuterRadius - this.Margin.Top, this.OuterRadius-this.Margin.Top);
			this.InnerArcSize = new Size(this.InnerRadius + this.Margin.Bottom, this.InnerRadius +this.Margin.Bottom);
			// Margins are consumed here, so a second call sees zero margins and yields an
			// untrimmed segment.
			this.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
		 }//end of function initPointsUsingInnerAndOuterRadius
		/*
		-------------------------------------------------------------
		fills out the points P1 -- P4
		assumptions:
		=>The arc segment must be as wide as the layout area
		=>Margin will reduce the size of the arc segment
		=>The arc reference point is bottom middle at halfwidth.
		==================================================================
		Assumptions:
		1.) They margins are already set.
		7.) The arc segment must be as wide as the layout is.
			a. The center reference point is Bottom middle.
		8.) The margins compact the geometry, but do not move it.
		---------------------------------------------------------------------
		----------------------------------------------------------------------
		*/
		public void initPoints()
		{
			//p1 & p2
			Point pointTemp = new Point(0, 0 + this.Margin.Top);
			// Same margin-to-angle conversion, measured at CenterRadius.
			double leftMarginIncrement = (Math.Atan((1.0*this.Margin.Left)/((1.0*this.CenterRadius))) * 180.0 / Math.PI);
			double rightMarginIncrement = (Math.Atan((1.0 * this.Margin.Right) / ((1.0 * this.CenterRadius))) * 180.0 / Math.PI);
			// Rotates about (0, OuterRadius), which is the ring center in item coordinates when
			// the item's top edge touches the outer circle at its middle.
			RotateTransform rotation = new RotateTransform(WidthAngle / 2.0 - rightMarginIncrement + RotationAngle, 0, this.OuterRadius);
			if (rotation.CanFreeze) rotation.Freeze();
			Point point1 = rotation.Transform(pointTemp);

			pointTemp = new Point(0, 0 + this.Margin.Top);
			rotation = new RotateTransform(-1 * WidthAngle / 2.0 + leftMarginIncrement+ RotationAngle, 0, this.OuterRadius);
			if (rotation.CanFreeze) rotation.Freeze();
			Point point2 = rotation.Transform(pointTemp);
			// The rotation ran with x centered on 0, so adding Width/2 moves the points into the
			// item's own coordinates.
			this.P1 = new Point(point1.X + this.Width / 2.0, point1.Y);
			this.P2 = new Point(point2.X + this.Width / 2.0, point2.Y);

			//p3 & p4
			pointTemp = new Point(0, this.Height - this.Margin.Bottom);
			rotation = new RotateTransform(-1 * WidthAngle / 2.0 + leftMarginIncrement + RotationAngle, 0, this.OuterRadius);
			if (rotation.CanFreeze) rotation.Freeze();
			point1 = rotation.Transform(pointTemp);
			this.P3 = new Point(point1.X + this.Width / 2.0, point1.Y);

			pointTemp = new Point(0, this.Height - this.Margin.Bottom);
			rotation = new RotateTransform(WidthAngle / 2.0 - rightMarginIncrement + RotationAngle, 0, this.OuterRadius);
			if (rotation.CanFreeze) rotation.Freeze();
			point2 = rotation.Transform(pointTemp);
			this.P4 = new Point(point2.X + this.Width / 2.0, point2.Y);

			//now caclculate the icon's size
			//height of the polar menu - top/bottom margins - topand botton padding
			double iconSize = this.Height - this.Margin.Top - this.Margin.Bottom - (this.Padding.Top + this.Padding.Bottom);
			this.IconSize = new Size(iconSize, iconSize);

			pointTemp = new Point(0, 0);
			// Rotating (0,0) about (0, CenterRadius) and then moving down Height/2 puts the icon
			// center at mid ring. This holds only while CenterRadius equals OuterRadius minus
			// Height/2, as the layout sets it.
			rotation = new RotateTransform(RotationAngle, 0, CenterRadius);
			if (rotation.CanFreeze) rotation.Freeze();
			pointTemp = rotation.Transform(pointTemp);
			pointTemp.X += -1* this.IconSize.Width / 2.0 + this.Width/2.0;
			pointTemp.Y += -1 * this.IconSize.Height / 2.0 + this.Height/2.0;
			this.IconPos = pointTemp;
			// The arc sizes are square because both arcs are circular. Their radii include the top
			// and bottom margins.
			this.OuterArcSize = new Size(this.OuterRadius - this.Margin.Top, this.OuterRadius-this.Margin.Top);
			this.InnerArcSize = new Size(this.InnerRadius + this.Margin.Bottom, this.InnerRadius +this.Margin.Bottom);
			//we need to initialize a tooltip;
			if (this.ToolTip != null && this.ToolTip.ToString().Length>0)
			{
				this.customToolTip = new ToolTip();
				this.customToolTip.Content = this.ToolTip;
			}
			else
				customToolTip = null;
			// Captured so the timer callback, which runs on a thread-pool thread, can post back to
			// this thread.
			this.context = SynchronizationContext.Current;


		}//end of function
		#endregion D1PolarMenuItem Functions

		#region D1PolarMenuItem Public Properties
		public double CenterRadius
		{
			get { return (double)GetValue(CenterRadiusProperty); }
			set { SetValue(CenterRadiusProperty, value); }
		}
		public double InnerRadius
		{
			get { return (double)GetValue(InnerRadiusProperty); }
			set { SetValue(InnerRadiusProperty, value); }
		}
		public double OuterRadius
		{
			get { return (double)GetValue(OuterRadiusProperty); }
			set { SetValue(OuterRadiusProperty, value); }
		}
		public Point IconPos
		{
			get { return (Point)GetValue(IconPosProperty); }
			set { SetValue(IconPosProperty, value); }
		}
		public Point P1
		{
			get { return (Point)GetValue(P1Property); }
			set { SetValue(P1Property, value); }
		}
		public Point P2
		{
			get { return (Point)GetValue(P2Property); }
			set { SetValue(P2Property, value); }
		}
		public Point P3
		{
			get { return (Point)GetValue(P3Property); }
			set { SetValue(P3Property, value); }
		}
		public Point P4
		{
			get { return (Point)GetValue(P4Property); }
			set { SetValue(P4Property, value); }
		}

		#endregion D1PolarMenuItem Public Properties

		#region Static Variables
		protected sealed override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// An item pressed itself holds the mouse, and the base click runs the command (or
			// drops it when the pointer has left); only a press made elsewhere, such as on the
			// menu's owner, and released here runs it below.
			bool bPressedHere = this.IsMouseCaptured;
			base.OnMouseLeftButtonUp(e);
			if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
			{

				if (!bPressedHere)
					this.Command.Execute(this.CommandParameter);
				// Left unhandled so the release still bubbles to parent elements.
				e.Handled = false;
			}
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonUp(e);
			if (this.Command != null)
			{

				this.Command.Execute(this.CommandParameter);
				e.Handled = false;
			}
		}
		// template that defines the appearance for this element
		private static ControlTemplate myTemplate;
		private ToolTip customToolTip;
		private bool bShowToolTip = false;
		private SynchronizationContext context;
		#endregion Static Variables

		#region Mouse enter leave
		
		// Let's override the mouse enter and mouse leave event handlers
		// in order to change the visual state
		protected sealed override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			if (customToolTip != null)
			{
				// Disposing the earlier timer keeps at most one pending tooltip tick per item. The
				// field is taken in one step, as the tick on a pool thread may clear it meanwhile.
				Timer oldTimer = Interlocked.Exchange(ref tooltipTimer, null);
				if(oldTimer!=null)
					oldTimer.Dispose();
				// One-shot timer: it fires after 500 ms and never repeats. It is its own state, so
				// its tick can tell whether it is still the item's timer.
				tooltipTimer = new Timer(showToolTipThread);
				tooltipTimer.Change(500, System.Threading.Timeout.Infinite);
				customToolTip.PlacementTarget = this;
				bShowToolTip = true;
			}
		}

		protected sealed override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			if (customToolTip != null)
			{
				customToolTip.IsOpen = false;
				// Clearing the flag makes any tick that is still pending do nothing.
				bShowToolTip = false;
			}
		}
		private void showToolTip(Object param)
		{
			// Checked again on the UI thread, because the pointer may leave between the post and
			// this call.
			if (bShowToolTip)
				customToolTip.IsOpen = true;
		}
		private void showToolTipThread(Object param)
		{
			// param is the timer that ticked; one that a later enter has replaced does nothing.
			if (tooltipTimer == param)
			{
				// The tick acts only while the pointer is still over the item, and it drops its
				// own timer, and only its own, before posting.
				if (bShowToolTip && Interlocked.CompareExchange(ref tooltipTimer, null, (Timer)param) == param)
				{
					((Timer)param).Dispose();
					context.Post(showToolTip, null);
				}
			}
		}
		#endregion Mouse enter leave
	}
}
