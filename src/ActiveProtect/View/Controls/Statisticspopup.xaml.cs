/*
 * A chart tracker popup that lists the files recorded as infected on one day of the current month,
 * read from the SQLite store. XValue from the chart point gives the day. When the control loads,
 * it queries the store. If nothing is found, it collapses itself and its parent panel, and it
 * shrinks the enclosing OxyPlot tracker to zero width with transparent brushes, so no empty box
 * appears. The ObservableCollection is the list's ItemsSource, so refilling it updates the
 * display.
 */
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.SqlLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiveProtect.View.Controls
{
    /// <summary>
    ///     Interaction logic for Statisticspopup.xaml
    /// </summary>
    public partial class Statisticspopup
    {
        public ObservableCollection<InfectedFile> InfectedFiles { get; set; }
        public Statisticspopup()
        {
            InfectedFiles = new ObservableCollection<InfectedFile>();
            InfectedFiles.Clear();

            InitializeComponent();

            // Items must be empty before ItemsSource is assigned, since WPF throws
            // InvalidOperationException when both are in use.
            ItemsControlInfectedItems.Items.Clear();

            ItemsControlInfectedItems.ItemsSource = InfectedFiles;


            // The casts below assume this control sits in a StackPanel whose parent is an OxyPlot
            // TrackerControl; any other placement throws InvalidCastException.
            this.Loaded += (sender,
                                args) =>
                                {
                                    GetDataForPoint();
                                    if (InfectedFiles.Count == 0)
                                    {
                                        ((StackPanel)Parent).Visibility = Visibility.Collapsed;
                                        Visibility = Visibility.Collapsed;
                                        ((OxyPlot.Wpf.TrackerControl)((StackPanel)Parent).Parent).Width = 0;
                                        ((OxyPlot.Wpf.TrackerControl)((StackPanel)Parent).Parent).Background = Brushes.Transparent;
                                        ((OxyPlot.Wpf.TrackerControl)((StackPanel)Parent).Parent).BorderBrush = Brushes.Transparent;
                                    }
                                };
        }

        public void GetDataForPoint()
        {
            // The year and month come from today, and the day is XValue rounded. For example,
            // XValue 14.6 in March gives 15 March of the current year. Math.Round uses banker's
            // rounding, so 14.5 gives 14. A day outside the month, such as 0 from an unset XValue,
            // makes the DateTime constructor throw.
            DateTime selectedDate = new DateTime(int.Parse(DateTime.Now.ToString("yyyy")),
                                                 int.Parse(DateTime.Now.ToString("MM")),
                                                 int.Parse(Math.Round(XValue).ToString()));

            List<InfectedFile>
                infectedFiles =
                    SqLiteAccess.Instance.SelectInfectedFilesForDownloadDate(selectedDate);

            InfectedFiles.Clear();

            foreach (var infectedFile in infectedFiles)
            {
                InfectedFiles.Add(infectedFile);
            }

            // Visibility is set here as well as in the Loaded handler, so calling this method
            // directly shows or hides the popup by itself.
            if (InfectedFiles.Count == 0)
                this.Visibility = Visibility.Collapsed;
            else this.Visibility = Visibility.Visible;
            ScanDate.Text =
                   selectedDate.ToString( Configuration.ActiveProtectDateFormat);
        }

        /// <summary>
        /// XValue defaults to 0.0, which is not a valid day, so the chart must set it before the
        /// control loads.
        /// </summary>
        public static readonly DependencyProperty XValueProperty = DependencyProperty.Register("XValue",
                                                                                               typeof(double),
                                                                                               typeof(Statisticspopup),
                                                                                               new FrameworkPropertyMetadata(
                                                                                                  XValueChanged));

        private static void XValueChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e)
        {
        }

        public double XValue
        {
            get { return (double)GetValue(XValueProperty); }
            set { SetValue(XValueProperty, value); }
        }
    }
}
