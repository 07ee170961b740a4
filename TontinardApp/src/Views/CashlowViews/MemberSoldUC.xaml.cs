/*
 * "Solde par membre" tab: each member's balance per fund, shown in a grid bound to one
 * ObservableCollection. The collection is bound empty in the constructor and filled on every
 * Loaded event. FillMemberSold asks the repository for each member's fund balances in turn and
 * appends them all to that single list. Dispose only drops the repository references.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// "Solde par membre" tab: each member's balance in each fund.
    /// </summary>
    public partial class MemberSoldUC : UserControl, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MemberSoldUC));
        private bool _disposed = false;

        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;

        /// <summary>
        /// Bound once to the grid; refills clear it and add rows in place.
        /// </summary>
        private ObservableCollection<MemberCashflowByFondView> _lstMemberCashflowByFondView;

        public MemberSoldUC(IAdministrationRepository administrationRepository,
            ICashflowRepository cashflowRepository, int customerId)
        {
            InitializeComponent();

            if (administrationRepository == null)
            {
                throw new ArgumentException($"{nameof(administrationRepository)} must not be null");
            }

            if (cashflowRepository == null)
            {
                throw new ArgumentException($"{nameof(cashflowRepository)} must not be null");
            }

            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;
            _lstMemberCashflowByFondView = new ObservableCollection<MemberCashflowByFondView>();
            // Unlike LoansUC, nothing is loaded here; the first fill happens on Loaded.
            memberSoldGrid.ItemsSource = _lstMemberCashflowByFondView;

            DataContext = this;
        }

        /// <summary>
        /// The tab is loaded each time it is shown, so the balances are read again after every
        /// transaction made on the other tabs.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FillMemberSold();
        }

        private void FillMemberSold()
        {
            try
            {
                _lstMemberCashflowByFondView.Clear();
                // One repository query per member; a member with no balance rows adds nothing to
                // the list.
                foreach (var user in _administrationRepository.GetUsersByCustomer(_CustomerId))
                {
                    foreach (var sold in _cashflowRepository.GetMemberCashflowByFondView(_CustomerId, user.UserId))
                    {
                        _lstMemberCashflowByFondView.Add(sold);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the fill partway, leaving the rows added so far, and is only
                // logged.
                _logger.Error("Error FillMemberSold: ", ex);
            }
        }

        #region Dispose methods

        ~MemberSoldUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulls the repository fields once; later calls return early. A Loaded event after
        /// disposal throws inside FillMemberSold, which catches and logs the error.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _administrationRepository = null;
            _cashflowRepository = null;
            _disposed = true;
        }
        #endregion
    }
}
