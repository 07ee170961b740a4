/*
 * Provides a text search over the active customer's cash movements. The FilterText property, bound
 * through the DataContext set to the control itself, drives everything: each changed value raises
 * PropertyChanged and then runs PerformCashflowFilterByText, which clears the shared result
 * collection, queries the repository and refills it for the grid. The repository must be supplied
 * at construction, and disposing only drops the reference to it.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Interaction logic for SearchCashflowUC.xaml
    /// </summary>
    public partial class SearchCashflowUC : UserControl, INotifyPropertyChanged, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SearchCashflowUC));
        private bool _disposed = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings; here only FilterText uses it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region General data definitions

        /// <summary>
        /// Created once in the constructor and refilled in place; the grid receives it as
        /// ItemsSource only after a search succeeds, so until then it shows no rows.
        /// </summary>
        private ObservableCollection<TontinardDtos.CashflowCustomData> _listOfSearchResults;
        private ICashflowRepository _cashflowRepository;

        public SearchCashflowUC(ICashflowRepository cashflowRepository)
        {
            InitializeComponent();

            if (cashflowRepository == null)
            {
                throw new ArgumentNullException($"{nameof(cashflowRepository)} should not be null");
            }

            _cashflowRepository = cashflowRepository;
            _listOfSearchResults = new ObservableCollection<TontinardDtos.CashflowCustomData>();

            // Lets the view's bindings reach FilterText on this control.
            DataContext = this;
        }
        #endregion

        #region Method Definitions
        /// <summary>
        /// Replaces the results with the cash movements of the active customer matching the text;
        /// on failure the error text is shown and the list stays cleared.
        /// </summary>
        private void PerformCashflowFilterByText(string filterText)
        {
            _listOfSearchResults.Clear();

            try
            {
                // The customer id is read from the shared settings at every search, not fixed at
                // construction, so a change of active customer takes effect on the next filter
                // change.
                var list = _cashflowRepository.GetCashflowCustomDatasByPattern(MyProperties.Instance.ActivCustomerId, filterText);

                foreach (var cashflow in list)
                {
                    _listOfSearchResults.Add(cashflow);
                }

                // Assigning the same collection again each time is harmless; the grid then tracks
                // its changes.
                cashflowSerachResults.ItemsSource = _listOfSearchResults;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        } 
        #endregion

        #region Public properties
        /// <summary>
        /// Starting at an empty string means a binding that first pushes "" finds no change and
        /// runs no search.
        /// </summary>
        private string _filterText = "";
        /// <summary>
        /// Bound with UpdateSourceTrigger=PropertyChanged, so every keystroke runs a new repository
        /// search; an unchanged value does not.
        /// </summary>
        public string FilterText
        {
            get {
                return _filterText;
            }
            set
            {
                // Example: typing "ab" and then erasing one letter searches "a", "ab", then "a"
                // again, because only the previous value is compared.
                if (_filterText != value)
                {
                    _filterText = value;
                    OnPropertyChanged("FilterText");
                    PerformCashflowFilterByText(_filterText);
                }
            }
        } 
        #endregion

        #region Events handlers

        private void cashflowSerachResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void cashflowSerachResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion

        #region Dispose and Destructor

        ~SearchCashflowUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            // Once the reference is cleared, a later filter change makes the repository call
            // throw; PerformCashflowFilterByText catches that and shows the message.
            if (_cashflowRepository != null)
                _cashflowRepository = null;

            _disposed = true;
        }
        #endregion
    }
}
