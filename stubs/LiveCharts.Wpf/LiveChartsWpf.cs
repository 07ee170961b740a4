// Stand-in for LiveCharts.Wpf: the chart controls and series the App declares. They hold their
// values (dependency properties where XAML binds them) and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf
{
    public abstract class Chart : Control
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart),
            new PropertyMetadata(null, (d, e) => ((Chart)d).OnItemsChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(nameof(LegendLocation), typeof(LegendLocation), typeof(Chart),
            new PropertyMetadata(LegendLocation.None));
        public static readonly DependencyProperty ChartLegendProperty = DependencyProperty.Register(nameof(ChartLegend), typeof(UserControl), typeof(Chart));
        public static readonly DependencyProperty DataTooltipProperty = DependencyProperty.Register(nameof(DataTooltip), typeof(UserControl), typeof(Chart));

        private readonly List<object> _logicalChildren = new List<object>();

        protected Chart()
        {
            Series = new SeriesCollection();
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }

        public UserControl ChartLegend
        {
            get { return (UserControl)GetValue(ChartLegendProperty); }
            set { SetValue(ChartLegendProperty, value); }
        }

        public UserControl DataTooltip
        {
            get { return (UserControl)GetValue(DataTooltipProperty); }
            set { SetValue(DataTooltipProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return _logicalChildren.GetEnumerator(); }
        }

        /// <summary>
        /// Series and axes join the chart's logical tree, so their bindings see its DataContext.
        /// </summary>
        protected void OnItemsChanged(object oldItems, object newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
                Adopt((IEnumerable)oldItems, false);
            }
            if (newItems is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
                Adopt((IEnumerable)newItems, true);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                Adopt(e.OldItems, false);
            }
            if (e.NewItems != null)
            {
                Adopt(e.NewItems, true);
            }
        }

        private void Adopt(IEnumerable items, bool add)
        {
            foreach (var element in items.OfType<FrameworkElement>())
            {
                if (add)
                {
                    _logicalChildren.Add(element);
                    AddLogicalChild(element);
                }
                else if (_logicalChildren.Remove(element))
                {
                    RemoveLogicalChild(element);
                }
            }
        }
    }

    /// <summary>
    /// Only AxisX is kept here, whereas the LiveCharts CartesianChart also has AxisY, which this
    /// stub lacks.
    /// </summary>
    public class CartesianChart : Chart
    {
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart),
            new PropertyMetadata(null, (d, e) => ((CartesianChart)d).OnItemsChanged(e.OldValue, e.NewValue)));

        public CartesianChart()
        {
            AxisX = new AxesCollection();
        }

        public AxesCollection AxisX
        {
            get { return (AxesCollection)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }
    }

    public class PieChart : Chart
    {
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(Axis));

        public IList<string> Labels
        {
            get { return (IList<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }
    }

    public abstract class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(Series));
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series));
        public static readonly DependencyProperty DataLabelsProperty = DependencyProperty.Register(nameof(DataLabels), typeof(bool), typeof(Series));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public bool DataLabels
        {
            get { return (bool)GetValue(DataLabelsProperty); }
            set { SetValue(DataLabelsProperty, value); }
        }

        /// <summary>
        /// In LiveCharts, LabelPoint is a dependency property. Here it is a plain property, so it
        /// cannot be the target of a XAML binding, and nothing in the stub calls it to format a
        /// label.
        /// </summary>
        public Func<ChartPoint, string> LabelPoint { get; set; }
    }

    public class ColumnSeries : Series
    {
    }

    public class PieSeries : Series
    {
    }

    public interface IChartLegend : INotifyPropertyChanged
    {
        List<SeriesViewModel> Series { get; set; }
    }

    public interface IChartTooltip : INotifyPropertyChanged
    {
        TooltipData Data { get; set; }
        TooltipSelectionMode? SelectionMode { get; set; }
    }

    public class SeriesViewModel
    {
        public string Title { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class DataPointViewModel
    {
        public SeriesViewModel Series { get; set; }
        public ChartPoint ChartPoint { get; set; }
    }

    public class TooltipData
    {
        public List<DataPointViewModel> Points { get; set; }
    }
}
