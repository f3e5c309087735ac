/*
 * Checks that the statistics plot, built from the SQLite database, counts only files recorded
 * today. Three records of different kinds written today give one downloads point with Y 3. The
 * infected one of them also gives one point with Y 1 on the second series.
 */
using System;
using System.Linq;
using ActiveProtect.Common.SqlModel;
using ActiveProtect.SqlLite;
using ActiveProtect.ViewModel.ViewModels;
using OxyPlot.Series;
using Xunit;

namespace Security.Tests
{
    [Collection("AppData")]
    public class StatisticsViewModelTests
    {
        [Fact]
        public void PlotShowsTodaysDownloadsAndInfectedFilesFromTheDatabase()
        {
            // The app-data folder must exist before the database is dropped and recreated, so each
            // run starts from only the records written below.
            TestFolders.Database();
            SqLiteAccess.Instance.DropAndCreateDb();
            var now = DateTime.Now;
            var db = SqLiteAccess.Instance;
            db.WriteOrUpdateSafeFile(new SafeFile(TestFolders.NewFile("plot-safe.exe"), now, "plot-safe.exe", now, ""));
            db.WriteOrUpdateInfectedFile(new InfectedFile(TestFolders.NewFile("plot-bad.exe"), now, 1, "plot-bad.exe", now, ""));
            db.WriteOrUpdateNewFile(new NewFile(TestFolders.NewFile("plot-new.exe"), "plot-new.exe", now));
            // This record is dated one month back and must not add to today's point, which would
            // turn the expected 3 into 4.
            var lastMonth = now.AddMonths(-1);
            db.WriteOrUpdateSafeFile(new SafeFile(TestFolders.NewFile("plot-old.exe"), lastMonth, "plot-old.exe", lastMonth, ""));

            var statistics = new StatisticsViewModel();
            statistics.CloseWindowEvent(null, null);

            var series = statistics.PlotModel.Series.Cast<LineSeries>().ToList();
            // Assert.Single fails unless exactly one point exists, so the old record may not add a
            // second point either.
            var downloads = Assert.Single(series[0].Points);
            Assert.Equal(now.Day, downloads.X);
            Assert.Equal(3, downloads.Y);
            Assert.Equal(1, Assert.Single(series[1].Points).Y);
        }
    }
}
