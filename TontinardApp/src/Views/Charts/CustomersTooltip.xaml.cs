/*
 * WPF user control serving as a LiveCharts tooltip: each assignment of Data raises change
 * notification, so the XAML, which is bound to the control itself, redraws with the new values.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TontinardApp.Views.Charts
{
    /// <summary>
    /// Interaction logic for CustomersTooltip.xaml
    /// </summary>
    public partial class CustomersTooltip : UserControl, IChartTooltip
    {
        private TooltipData _data;
        public CustomersTooltip()
        {
            InitializeComponent();
            // Self data context lets XAML bind straight to Data and SelectionMode.
            DataContext = this;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public TooltipData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }
        
        /// <summary>
        /// Raises no change notification, so bindings see only the value present when first read.
        /// </summary>
        public TooltipSelectionMode? SelectionMode { get; set; }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
