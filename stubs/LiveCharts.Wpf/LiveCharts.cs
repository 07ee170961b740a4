// Stand-in for the LiveCharts core package (namespaces LiveCharts, LiveCharts.Configurations,
// LiveCharts.Definitions.Series): the value, point and mapper types the App uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    public class SeriesCollection : ObservableCollection<Definitions.Series.ISeriesView>
    {
    }

    public class ChartPoint
    {
        public double Y { get; set; }
        /// <summary>Share of this point in the total of its series (0 to 1).</summary>
        public double Participation { get; set; }
    }

    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }

    public enum TooltipSelectionMode
    {
        Auto,
        OnlySender,
        SharedXValues,
        SharedYValues
    }

    /// <summary>Global mappers by value type, as registered by the caller.</summary>
    public static class Charting
    {
        private static readonly Dictionary<Type, object> _configurations = new Dictionary<Type, object>();

        public static void For<T>(object config)
        {
            _configurations[typeof(T)] = config;
        }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>Maps a value (and its index) to the X and Y of a chart point.</summary>
    public class CartesianMapper<T>
    {
        private Func<T, int, double> _x;
        private Func<T, double> _y;

        public CartesianMapper<T> X(Func<T, int, double> x)
        {
            _x = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            _y = y;
            return this;
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
        string Title { get; }
        IChartValues Values { get; }
    }
}
