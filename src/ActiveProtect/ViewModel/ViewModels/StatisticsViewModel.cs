/*
 * Draws an OxyPlot chart with one line of downloads and one of infected files over the days of the
 * current month. Refresh queries SqLiteAccess for each line, keeps this month's rows and sums
 * NumberOfDownloads per day. It then swaps the points under the plot's SyncRoot and raises
 * UpdatePlot. The constructor fills the chart once. The timer then refreshes it on a thread-pool
 * thread until CloseWindowEvent stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using ActiveProtect.Common;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.SqlLite;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace ActiveProtect.ViewModel.ViewModels
{
    /// <summary>
    /// The statistics page: downloads and infected files per day of this month, read again from the
    /// scan database every refresh interval; UpdatePlot tells the view to redraw.
    /// </summary>
    public class StatisticsViewModel
    {
        private readonly Timer _refresh = new Timer(Configuration.RefreshViewThread);
        private readonly LineSeries _downloads = new LineSeries { Title = "Downloads" };
        private readonly LineSeries _infected = new LineSeries { Title = "Infected" };

        public event Action UpdatePlot;

        public StatisticsViewModel()
        {
            PlotModel = new PlotModel();
            // The x-axis runs from day 1 to the month's length at construction, for example 1 to
            // 30 in June.
            PlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 1, Maximum = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) });
            // The y-axis has no maximum, so it scales to the largest daily count.
            PlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0 });
            PlotModel.Series.Add(_downloads);
            PlotModel.Series.Add(_infected);
            Refresh();
            _refresh.Elapsed += (s, e) => Refresh();
            _refresh.Start();
        }

        public PlotModel PlotModel { get; }

        /// <summary>
        /// One point per day of the current month: the day and the number of files of that day.
        /// </summary>
        private static List<DataPoint> PointsOfThisMonth(IEnumerable<StatisticsData> rows) =>
            rows.Where(row => row.DownloadDate.Year == DateTime.Now.Year && row.DownloadDate.Month == DateTime.Now.Month)
                .GroupBy(row => row.DownloadDate.Day)
                .OrderBy(day => day.Key)
                .Select(day => new DataPoint(day.Key, day.Sum(row => row.NumberOfDownloads)))
                .ToList();

        public void Refresh()
        {
            try
            {
                // Rows of the 3rd with 2 and 5 downloads and a row of the 7th with 1 give the
                // points (3,7) and (7,1). Days without rows get no point, so the line joins those
                // two directly.
                var downloads = PointsOfThisMonth(SqLiteAccess.Instance.SelectDownloadDataForStatistics());
                var infected = PointsOfThisMonth(SqLiteAccess.Instance.SelectInfectedDataForStatistics());
                // The timer runs off the GUI thread; the lock keeps the plot from being drawn
                // while its points are half replaced.
                lock (PlotModel.SyncRoot)
                {
                    _downloads.Points.Clear();
                    _downloads.Points.AddRange(downloads);
                    _infected.Points.Clear();
                    _infected.Points.AddRange(infected);
                }
                // Raised outside the lock on the refreshing thread. During the constructor's first
                // Refresh no handler is attached yet, so nothing is raised.
                UpdatePlot?.Invoke();
            }
            catch (Exception e)
            {
                // On a failed read the previous points stay until the next tick.
                AbLog.Log.Instance.Info("Statistics refresh - " + e.Message);
            }
        }

        public void CloseWindowEvent(object sender, EventArgs e) => _refresh.Stop();
    }
}
