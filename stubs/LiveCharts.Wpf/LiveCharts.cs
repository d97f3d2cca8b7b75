// Stand-in for the LiveCharts and LiveCharts.Wpf packages (not served here): the chart data model that
// 040's SensitivityTestViewModel fills (series collection, line series, chart values, observable points).
// It holds the data and raises the collection changes; it draws nothing.
using System;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>
    /// A point of a chart as handed to a series' label formatter.
    /// </summary>
    public class ChartPoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// The values of one series.
    /// </summary>
    public interface IChartValues : System.Collections.IList
    {
    }

    /// <summary>
    /// The values of one series, observable so that a chart follows their changes.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>
    /// A series of a chart.
    /// </summary>
    public interface ISeriesView
    {
        string Title { get; set; }

        IChartValues Values { get; set; }
    }

    /// <summary>
    /// The series a chart shows.
    /// </summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A point with X and Y values.
    /// </summary>
    public class ObservablePoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A series drawn as a line through its values.
    /// </summary>
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        /// <summary>
        /// Formats the label of a point.
        /// </summary>
        public Func<ChartPoint, string> LabelPoint { get; set; }
    }
}
