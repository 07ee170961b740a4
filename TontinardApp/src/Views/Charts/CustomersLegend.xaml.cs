/*
 * WPF user control serving as a LiveCharts legend: the chart hands it a list of series, and the
 * control binds its own XAML to itself and raises change notification so the shown list refreshes.
 */
using LiveCharts.Wpf;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TontinardApp.Views.Charts
{
    /// <summary>
    /// Interaction logic for CustomersLegend.xaml
    /// </summary>
    public partial class CustomersLegend : UserControl, IChartLegend
    {
        private List<SeriesViewModel> _series;
        public CustomersLegend()
        {
            InitializeComponent();
            // Making the control its own data context lets XAML bindings reach Series directly.
            DataContext = this;
        }
        public List<SeriesViewModel> Series
        {
            get { return _series; }
            set
            {
                _series = value;
                // The string must match the property name exactly, or bound views keep showing the
                // old list.
                OnPropertyChanged("Series");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
