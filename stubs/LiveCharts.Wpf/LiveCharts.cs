// Stand-in for the LiveCharts 0.9 libraries (not served by NuGet here): only the members ZaltaLio uses.
// No chart is drawn: a chart lists its series' figures as text.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Wpf;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> values) : base(values) { }
    }

    public class SeriesCollection : ObservableCollection<Series> { }

    public enum LegendLocation { None, Left }
}

namespace LiveCharts.Wpf
{
    public class Series
    {
        public string Title { get; set; }
        public IEnumerable Values { get; set; }
        public bool DataLabels { get; set; }
    }

    public class ColumnSeries : Series { }
    public class LineSeries : Series { }
    public class PieSeries : Series { }
    public class RowSeries : Series { public Brush Fill { get; set; } }

    public class Separator { public double Step { get; set; } }

    public class Axis
    {
        public string Title { get; set; }
        public IList<string> Labels { get; set; }
        public double LabelsRotation { get; set; }
        public double FontSize { get; set; }
        public Separator Separator { get; set; }
        public Func<double, string> LabelFormatter { get; set; }
        public double MinValue { get; set; }
    }

    public class AxesCollection : ObservableCollection<Axis> { }

    /// <summary>Holds series and axes and shows one line per value: "series – label: value".</summary>
    public class Chart : UserControl
    {
        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(
            nameof(LegendLocation), typeof(LegendLocation), typeof(Chart), new PropertyMetadata(LegendLocation.None));

        public LegendLocation LegendLocation { get => (LegendLocation)GetValue(LegendLocationProperty); set => SetValue(LegendLocationProperty, value); }

        private readonly TextBlock _text = new() { Margin = new Thickness(8) };
        private SeriesCollection _series = new();
        private AxesCollection _axisX = new(), _axisY = new();

        public Chart()
        {
            Content = new ScrollViewer { Content = _text, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            _series.CollectionChanged += Refresh;
            _axisX.CollectionChanged += Refresh;
            _axisY.CollectionChanged += Refresh;
        }

        public SeriesCollection Series { get => _series; set => Swap(ref _series, value); }
        public AxesCollection AxisX { get => _axisX; set => Swap(ref _axisX, value); }
        public AxesCollection AxisY { get => _axisY; set => Swap(ref _axisY, value); }

        private void Swap<T>(ref T field, T value) where T : INotifyCollectionChanged, new()
        {
            field.CollectionChanged -= Refresh;
            field = value ?? new T();
            field.CollectionChanged += Refresh;
            Refresh(null, null);
        }

        /// <summary>
        /// Only changes to the series and axis collections redraw the text. Adding to a series'
        /// Values after the series is in the chart shows nothing new in this stub, unlike
        /// LiveCharts, whose charts update as their ChartValues change.
        /// </summary>
        private void Refresh(object sender, NotifyCollectionChangedEventArgs e)
        {
            var axes = _axisX.Concat(_axisY).ToList();
            var labels = axes.FirstOrDefault(a => a.Labels != null)?.Labels;
            var format = axes.FirstOrDefault(a => a.LabelFormatter != null)?.LabelFormatter ?? (v => v.ToString("N2"));
            var sb = new StringBuilder();
            foreach (var series in _series)
            {
                int i = 0;
                foreach (var value in series.Values ?? Array.Empty<object>())
                {
                    string label = labels != null && i < labels.Count ? " – " + labels[i] : "";
                    sb.AppendLine($"{series.Title}{label}: {format(Convert.ToDouble(value))}");
                    i++;
                }
            }
            _text.Text = sb.ToString();
        }
    }

    public class CartesianChart : Chart { }
    public class PieChart : Chart { }
}
