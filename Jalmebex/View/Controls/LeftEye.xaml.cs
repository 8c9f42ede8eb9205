/*
 * Moves the child element named Diamond by the X and Y dependency property values, using a
 * translate transform. The offset is applied once: on Loaded for the parameterless constructor, or
 * at once for the constructor that takes coordinates. The properties register no change callback,
 * so X or Y set after that point do not move Diamond.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalmebex.View.Controls
{
	/// <summary>
	/// Interaction logic for LeftEye.xaml
	/// </summary>
	public partial class LeftEye : UserControl
	{
		public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(LeftEye), new PropertyMetadata(0.0D));

		public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(LeftEye), new PropertyMetadata(0.0D));

		public double X
		{
			get
			{
				return (double)GetValue(XProperty);
			}
			set
			{
				SetValue(XProperty, value);
			}
		}
		
		public double Y
		{
			get
			{
				return (double)GetValue(YProperty);
			}
			set
			{
				SetValue(YProperty, value);
			}
		}

		public LeftEye()
		{
			InitializeComponent();
			// Waiting for Loaded lets X and Y values set in XAML be in place before the transform
			// is built.
			Loaded += delegate (object s, RoutedEventArgs e)
			{
				TranslateLines();
			};
		}

		public LeftEye(double x, double y)
		{
			InitializeComponent();
			X = x;
			Y = y;
			TranslateLines();
		}

		private void TranslateLines()
		{
			// Each call assigns a new TranslateTransform, which replaces any RenderTransform
			// Diamond already had.
			Diamond.RenderTransform = new TranslateTransform(X, Y);
		}
	}
}
