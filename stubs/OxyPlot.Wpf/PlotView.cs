// Stand-in for the OxyPlot.Wpf renderer: PlotView holds the OxyPlot.Core model it is given and
// draws nothing; TrackerControl is the frame its tracker template places around a data point.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView));

        public static readonly DependencyProperty DefaultTrackerTemplateProperty =
            DependencyProperty.Register("DefaultTrackerTemplate", typeof(ControlTemplate), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public ControlTemplate DefaultTrackerTemplate
        {
            get => (ControlTemplate)GetValue(DefaultTrackerTemplateProperty);
            set => SetValue(DefaultTrackerTemplateProperty, value);
        }

        public PlotModel ActualModel => Model;
    }

    public class TrackerControl : ContentControl
    {
    }
}
