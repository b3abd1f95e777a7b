using System;
using System.Windows;
using System.Windows.Controls;

namespace Graphs.PieChartHelpers
{
    /// <summary>
    /// The pie chart's layout is defined by an xaml file called PieChartLayout.xaml. 
    /// 
    /// The code-behind declares inherited attached properties that name the plotted
    /// property and the property holding its color, and exposes the warning that gets
    /// displayed when there is no data in the chart. 
    /// </summary>
    public partial class PieChartLayout : UserControl
    {
        /// <summary>
        /// Wraps the attached property, so a value set on the layout is inherited by its children
        /// instead of being set on each one.
        /// </summary>
        public string PlottedProperty
        {
            get
            {
                return GetPlottedProperty(this);
            }
            set
            {
                SetPlottedProperty(this, value);
            }
        }

        public string PlottedColorProperty
        {
            get
            {
                return GetPlottedColorProperty(this);
            }
            set
            {
                SetPlottedColorProperty(this, value);
            }
        }
        
        /// <summary>
        /// Registered as inherited so any descendant can read the plotted property name from the
        /// nearest ancestor that sets it. It defaults to "" rather than null when nothing up the
        /// tree sets it.
        /// </summary>
        public static readonly DependencyProperty PlottedPropertyProperty =
            DependencyProperty.RegisterAttached("PlottedProperty", typeof(String), typeof(PieChartLayout),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Inherits));
        public static void SetPlottedProperty(UIElement element, String value)
        {
            element.SetValue(PlottedPropertyProperty, value);
        }
        public static String GetPlottedProperty(UIElement element)
        {
            return (String)element.GetValue(PlottedPropertyProperty);
        }
        /// <summary>
        /// Inherited like PlottedProperty, with a default of "".
        /// </summary>
        public static readonly DependencyProperty PlottedColorPropertyProperty =
            DependencyProperty.RegisterAttached("PlottedColorProperty", typeof(String), typeof(PieChartLayout),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Inherits));
        public static void SetPlottedColorProperty(UIElement element, String value)
        {
            element.SetValue(PlottedColorPropertyProperty, value);
        }
        public static String GetPlottedColorProperty(UIElement element)
        {
            return (String)element.GetValue(PlottedColorPropertyProperty);
        }
        
        public PieChartLayout()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Declare the setter of the NoDataWarning property defined in PieChartLayout.xaml.cs used
        /// to set the text for the warning that gets displayed when there is no data in the
        /// chart. 
        /// </summary>
        public String NoDataWarning
        {
            // Write-only. The text goes straight into the text block, and nothing keeps a copy.
            set
            {
                noDataTextBlock.Text = value;
            }
        }
        

        /// <summary>
        /// Declare the setter of the ShowNoDataWarning property defined in PieChartLayout.xaml.cs used
        /// to set the visibility of the no data warning. 
        /// </summary>
        public Boolean ShowNoDataWarning
        {
            set
            {
                // The outline and the text are toggled together. Hidden rather than Collapsed
                // keeps their space reserved, so the layout does not shift when the warning
                // appears or disappears.
                noDataContour.Visibility = noDataTextBlock.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
