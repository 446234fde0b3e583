/*
 * Declares the range control's four double values as dependency properties, so XAML can bind and
 * style them. Each CLR property only passes through GetValue and SetValue, because WPF bindings
 * set the dependency property directly and would skip any extra logic in a setter.
 */
using System.Windows;
using System.Windows.Controls;

namespace UserControlFun
{
    /// <summary>
    /// Two sliders laid over each other, one per thumb, for the main window's time range.
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        /// <summary>
        /// The defaults are written as 0d because a default of a different type from the property
        /// fails at registration. No callback or coercion is attached, so nothing here keeps
        /// LowerValue at or below UpperValue or inside Minimum..Maximum.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0d));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0d));
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider), new PropertyMetadata(0d));
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider), new PropertyMetadata(0d));

        public RangeSlider()
        {
            InitializeComponent();
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }
    }
}
