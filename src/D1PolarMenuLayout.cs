namespace ZensaVel
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Automation;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// Places children evenly around a ring. The outer radius is half the arranged height and the
	/// thickness is RingThickness1.
	/// </summary>
	public class D1PolarMenuLayout : Panel
	{
		static D1PolarMenuLayout()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(D1PolarMenuLayout), new FrameworkPropertyMetadata(typeof(D1PolarMenuLayout)));
		}

		public static readonly DependencyProperty RingThickness1Property =
				DependencyProperty.Register("RingThickness1", typeof(double), typeof(D1PolarMenuLayout));
		public double RingThickness1
		{
			get { return (double)GetValue(RingThickness1Property); }
			set { SetValue(RingThickness1Property, value); }
		}
		protected sealed override Size MeasureOverride(Size constraint)
		{
			//handle no bounds for the measurement
			if (Double.IsInfinity(constraint.Width))
				constraint.Width = 150.0;
			// With no bound, each axis falls back to 150 so that children are measured against a
			// finite size.
			if (Double.IsInfinity(constraint.Height))
				constraint.Height = 150.0;

			foreach (UIElement element in this.InternalChildren)
			{
				element.Measure(constraint);
			}
			// The panel asks for a square whose side is the smaller of the two sides.
			double maxSize = Math.Min(constraint.Width, constraint.Height);
			return (new Size(maxSize, maxSize));
		}

		protected sealed override Size ArrangeOverride(Size arrangeBounds)
		{

			base.ArrangeOverride(arrangeBounds);

			if (this.InternalChildren.Count == 0)
				return arrangeBounds;

			//Calculate angle and width by equal distribution.
			D1PolarMenuItem aPolarMenuItem;
			//360 divided by the number of items
			//to get our width for each angle
			double widthAngle= 360.0/this.InternalChildren.Count;

			//this is how we can track the angle as we move around the circle
			double currentRotationAngle = 0.0;
			// Each child gets 360/count degrees, for example 90 each for four children. Only the
			// height sets the radius.
			double outRadius = arrangeBounds.Height / 2.0;
			double innerRadius = outRadius - this.RingThickness1;

			Rect finalRect = new Rect(arrangeBounds);
			// widthAngle is positive whenever there are children, so length equals outRadius and
			// each slot box is one radius wide.
			double length = outRadius * Math.Sign(widthAngle / 2);

			foreach (UIElement element in this.InternalChildren)
			{
				// each child could be of a different type

				if (element.GetType().Equals(typeof(D1PolarMenuItem)))
				{
					// Matching is by exact type, so subclasses take the other branch.
					aPolarMenuItem = (D1PolarMenuItem)element;

					//input the geometry radii
					aPolarMenuItem.OuterRadius = outRadius;
					aPolarMenuItem.InnerRadius = innerRadius;

					//input the geometry angles
					aPolarMenuItem.WidthAngle = widthAngle;
					aPolarMenuItem.RotationAngle = currentRotationAngle;

					//input the geometry heights
					aPolarMenuItem.Height = this.RingThickness1;
					aPolarMenuItem.CenterRadius = (outRadius - this.RingThickness1 / 2.0);

					//input the geometry widths
					aPolarMenuItem.Width = length;

					aPolarMenuItem.initPoints();

					// Each item box is centered on the panel's top edge. The item is turned into
					// place by its own geometry, not by a transform.
					Point topLeft = new Point(finalRect.Left + (finalRect.Width - aPolarMenuItem.Width) / 2, finalRect.Top);

					element.Arrange(new Rect(topLeft,
						new Size(aPolarMenuItem.Width, this.RingThickness1)));
				}//here
				else
				{ 
					//any other child is rotated into its place on the ring
					Point topLeft = new Point(finalRect.Left + (finalRect.Width - length) / 2, finalRect.Top);
					// Turns about the panel center as seen from the child's box: half the slot
					// width across and half the panel height down.
					RotateTransform rotation = new RotateTransform(currentRotationAngle, length / 2, finalRect.Height / 2);
					if (rotation.CanFreeze) rotation.Freeze();
					element.RenderTransform = rotation;
					element.Arrange(new Rect(topLeft,
						new Size(length, this.RingThickness1)));
				}//here
			
				// The angle advances for every child, so non-item children also use up a slot.
				currentRotationAngle += widthAngle;
			}
			return arrangeBounds;
		}

		public void cleanUp()
		{
			foreach (UIElement element in this.InternalChildren)
			{
				if (element.GetType().Equals(typeof(D1PolarMenuItem)))
				{
					D1PolarMenuItem aPolarMenuItem = (D1PolarMenuItem)element;
					// Only children of exactly this type have their content cleared.
					aPolarMenuItem.Content = null;
				}
			}
		}
	}
}
