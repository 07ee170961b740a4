/*
 * A WPF dashboard control for one customer's public association. It loads per-fund cashflow totals
 * into a grid and a pie chart, sums them into a balance label, plots the last 12 months' totals on
 * a cartesian chart, hosts an archive report control in a tab, and opens a report viewer window on
 * request. All data is loaded once in the constructor, and repository exceptions propagate out of
 * it. When a report list comes back empty, a single zero-valued placeholder entry is added to it
 * so its chart has something to draw.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using TontinardApp.Views.Charts;
using TontinardApp.Views.Reports;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Impl;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.PubAssociation
{
    public partial class PasMainUC : UserControl, IDisposable, INotifyPropertyChanged
    {
        private bool _disposed = false;

        private IAdministrationRepository _administrationRepository;

        private IPublicAssociationRepository _publicAssociationRepository;

        private readonly int _CustomerId;

        /// <summary>
        /// Filled once in the constructor; InitPieChart may append a placeholder entry to it.
        /// </summary>
        private List<CashflowReportByFondView> _lstCashflowReportByFondView;

        private List<LastMonthsReportView> _lstLastMonthsReportView;

        private string _CurrentGroupSoldAmount = "";

        /// <summary>
        /// Set once in the constructor from the fund totals.
        /// </summary>
        public string CurrentGroupSoldAmount
        {
            get
            {
                return this._CurrentGroupSoldAmount;
            }
            set
            {
                if (this._CurrentGroupSoldAmount != value)
                {
                    this._CurrentGroupSoldAmount = value;
                    this.OnPropertyChanged("CurrentGroupSoldAmount");
                }
            }
        }

        
        

        /// <summary>
        /// The balance is summed before InitPieChart can add its placeholder, so an empty list
        /// gives "0 X" for currency X. Totals 100 and 250.75 give "350.75 X". The cartesian chart
        /// is built before the pie chart, and both set DataContext to this.
        /// </summary>
        public PasMainUC(IAdministrationRepository administrationRepository, IPublicAssociationRepository publicAssociationRepository, int customerId)
        {
            InitializeComponent();
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository must not be null");
            }
            if (publicAssociationRepository == null)
            {
                throw new ArgumentException("publicAssociationRepository must not be null");
            }

            _administrationRepository = administrationRepository;
            _publicAssociationRepository = publicAssociationRepository;
            _CustomerId = customerId;

            _lstCashflowReportByFondView = _publicAssociationRepository.GetCashflowReportByFondView(_CustomerId);
            
            CashflowByFondGrid.ItemsSource = _lstCashflowReportByFondView;
            CurrentGroupSoldAmount = _lstCashflowReportByFondView.Sum(c => c.TotalAmount) + " " +
                        TontinardApp.Utils.MyProperties.Instance.Currency;

            this._lstLastMonthsReportView = _publicAssociationRepository.GetLastMonthsReportView(this._CustomerId, 12);
            

            // The archive tab gets the constructor parameter, which is the same object just stored
            // in the field.
            AchivTabItem.Content = new TontinardApp.Views.Reports.ReportArchivUC(_administrationRepository,
                publicAssociationRepository,_CustomerId, true);

            InitCartesianChart();
            InitPieChart();
        }


        //Function to load the pie chart data...
        private void InitPieChart()
        {
            DataContext = this;
            Items = new ObservableCollection<LiveCharts.Definitions.Series.ISeriesView>();

            Func<LiveCharts.ChartPoint, string> labelPoint = chartPoint =>
            {
                // Shows the value followed by the point's share of the whole pie as a percentage;
                // a slice of 250 out of 1000 shows 250 with 25 %.
                return string.Format("{0} ({1:P})", chartPoint.Y, chartPoint.Participation);
            };

            //create a series collection to hold a pie series
            LiveCharts.SeriesCollection series = new LiveCharts.SeriesCollection();

            // Adds a zero slice titled "NONE" so the chart has one series when there are no funds.
            if(this._lstCashflowReportByFondView.Count <= 0)
            {
                this._lstCashflowReportByFondView.Add(new TontinardDtos.CashflowReportByFondView()
                {
                    TotalAmount = 0,
                    Currency = TontinardApp.Utils.MyProperties.Instance.Currency,
                    Name = "NONE"
                });
            }
            
            foreach (var item in _lstCashflowReportByFondView)
            {
                series.Add(new LiveCharts.Wpf.PieSeries
                {
                    Title = item.Name,
                    Values = new LiveCharts.ChartValues<double> { decimal.ToDouble(item.TotalAmount) },
                    DataLabels = true,
                    LabelPoint = labelPoint
                });
            }

            myPieChart.Series = series;
            myPieChart.LegendLocation = LiveCharts.LegendLocation.Right;
        }

        /// <summary>
        /// Customers and Labels raise no change notification, so reassigning them after
        /// construction would not update the bindings.
        /// </summary>
        public LiveCharts.ChartValues<CustomerVm> Customers { get; set; }

        public List<string> Labels { get; set; }

        public ObservableCollection<LiveCharts.Definitions.Series.ISeriesView> Items { get; private set; }

        /// <summary>
        /// Each report entry becomes one CustomerVm and one label at the same index, so the X
        /// position and its axis label stay aligned. The placeholder uses the current month and
        /// year.
        /// </summary>
        private void InitCartesianChart()
        {

            if(this._lstLastMonthsReportView.Count <= 0)
            {
                this._lstLastMonthsReportView.Add(new LastMonthsReportView()
                {
                    TotalAmount = 0,
                    Currency = TontinardApp.Utils.MyProperties.Instance.Currency,
                    Month = DateTime.Now.Month,
                    Year = DateTime.Now.Year,
                });
            }
            Customers = new LiveCharts.ChartValues<CustomerVm>();
            Labels = new List<string>();

            foreach (var item in this._lstLastMonthsReportView)
            {
                Customers.Add(new CustomerVm()
                {
                    Amount = item.TotalAmount,
                    Month = item.Month,
                    Year = item.Year,
                    DisplayLabel = item.AmountDisplay
                });
                Labels.Add(item.Label);
            }

            // Registers the CustomerVm mapper globally for that type: X is the point's index in
            // the list and Y is Amount as a double.
            LiveCharts.Charting.For<CustomerVm>(LiveCharts.Configurations.Mappers.Xy<CustomerVm>()
                .X((value, index) => index)
                .Y(value => (double)value.Amount));
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        ~PasMainUC()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the two repository references, whatever the disposing flag says.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource.
            if (!_disposed)
            {
                if (_administrationRepository != null)
                    _administrationRepository = null;

                if (_publicAssociationRepository != null)
                    _publicAssociationRepository = null;
            }
            _disposed = true;
        }

        /// <summary>
        /// Uses the current repository field, which is null after Dispose. ShowDialog blocks until
        /// the viewer is closed.
        /// </summary>
        private void BtnOpenReport_Click(object sender, RoutedEventArgs e)
        {
            PubCustomerReportViewer reportViewer = new PubCustomerReportViewer(_publicAssociationRepository, _CustomerId);
            reportViewer.ShowDialog();
        }
    }
}
