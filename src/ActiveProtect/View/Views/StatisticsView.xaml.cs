/*
 * A view that redraws its chart whenever its StatisticsViewModel raises UpdatePlot.
 */
using System.Windows;
using System.Windows.Controls;

namespace ActiveProtect.View.Views
{
    /// <summary>
    ///     Interaction logic for StatisticsView.xaml
    /// </summary>
    public partial class StatisticsView
    {
        public StatisticsView()
        {
            // The DataContext used next must already be a StatisticsViewModel after this call.
            InitializeComponent();

            ((ViewModel.ViewModels.StatisticsViewModel) DataContext).UpdatePlot += UpdatePlot;
        }

        public void UpdatePlot()
        {
            // Off the UI thread, the redraw goes through a blocking Dispatcher.Invoke instead.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                PlotThing.ActualModel.InvalidatePlot(true);
                return;
            }

            Application.Current.Dispatcher.Invoke(() => { PlotThing.ActualModel.InvalidatePlot(true); });
        }
    }
}
