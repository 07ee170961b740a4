/*
 * User control that lists a customer's sanctions in a grid and lets the user apply, pay or delete
 * them. The grid is bound once to an ObservableCollection that FillSanctions clears and refills in
 * place. Applying opens TransactionCrudView set up for a sanction, paying opens PaySanctionView,
 * and deleting asks for confirmation first. After each successful change the list is reloaded and
 * ExecuteCallerMethod is raised so the hosting view can update itself.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Interaction logic for SanctionsUC.xaml
    /// </summary>
    public partial class SanctionsUC : UserControl, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SanctionsUC));
        private bool _disposed = false;

        #region Genral data definitions

        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;

        /// <summary>
        /// The same collection instance stays bound to the grid for the control's lifetime, so
        /// refreshes change its contents instead of replacing it.
        /// </summary>
        private ObservableCollection<SanctionView> _lstSanctionView;


        public SanctionsUC(IAdministrationRepository administrationRepository,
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
            // The collection has to exist before SetInitialData, which fills it and binds it to
            // the grid.
            _lstSanctionView = new ObservableCollection<SanctionView>();
            SetInitialData();

            // Making the control its own DataContext lets the XAML bind to its public members;
            // this happens after the initial data is loaded.
            DataContext = this;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Raised after every successful apply, pay or delete, so a subscriber can refresh totals
        /// or other views.
        /// </summary>
        public event EventHandler ExecuteCallerMethod;

        protected virtual void OnExecuteCallerMethod()
        {
            // The null-conditional call skips raising when nothing is subscribed.
            ExecuteCallerMethod?.Invoke(this, EventArgs.Empty);
        }

        private void SetInitialData()
        {
            try
            {
                // FillSanctions catches and logs its own errors, so a failed load still leaves the
                // grid bound, just empty.
                FillSanctions();
                unpaySanctionGrid.ItemsSource = _lstSanctionView;
            }
            catch (Exception ex)
            {
                _logger.Error("Init data error: ", ex);
            }

        }

        public void FillSanctions()
        {

            try
            {
                // The list is cleared first, so if GetSanction throws the grid shows nothing and
                // the error only goes to the log.
                _lstSanctionView.Clear();
                var list = _cashflowRepository.GetSanction(_CustomerId);
                foreach (var sanction in list)
                {
                    _lstSanctionView.Add(sanction);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error FillSanctions: ", ex);
            }
        }
        #endregion

        #region Events handlers

        private void BtnApplySanction_Clik(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flags mark an incoming transfer for members that is a sanction, neither a
                // loan nor a pay-in/out; see TransactionRequestData.
                TransactionCrudView transactionCrudView = new TransactionCrudView(_administrationRepository, _cashflowRepository, new TransactionRequestData
                {
                    CustomerId = _CustomerId,
                    ForMembers = true,
                    FormTitle = Properties.Resource1.APPLY_SANCTION,
                    RequestTransferTyp = TransferTyp.I,
                    IsLoan = false,
                    IsSanction = true,
                    IsPayInOut = false
                });

                // ShowDialog returns a nullable bool, so a null result is treated the same as
                // cancel and nothing is reloaded.
                if (transactionCrudView.ShowDialog() == true)
                {
                    FillSanctions();
                    OnExecuteCallerMethod();
                }
            }
            catch (Utils.NoCashflowGroupException)
            {
                MessageBox.Show("Aucun fond disponible pour effectuer des transactions. Créez d'abord des fond et essayez à nouveau");
            }
        } 
        #endregion

        #region Dispose methods

        ~SanctionsUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the cashflow repository reference is cleared; _disposed makes repeat calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (_cashflowRepository != null)
                _cashflowRepository = null;

            _disposed = true;
        }
        #endregion

        private void BtnPaySanctions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing -1 opens the payment dialog with no preselected sanction, so the user
                // picks one.
                var view = new PaySanctionView(_cashflowRepository, _CustomerId, -1);
                if (view.ShowDialog() == true)
                {
                    FillSanctions();
                    OnExecuteCallerMethod();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        private void BtnPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag must hold the sanction id as integer text; otherwise int.Parse
                // throws into the catch below and the user sees REQUEST_FAIL.
                var sanctionId = int.Parse(((Button)sender).Tag.ToString());

                var view = new PaySanctionView(_cashflowRepository, _CustomerId, sanctionId);
                if (view.ShowDialog() == true)
                {
                    FillSanctions();
                    OnExecuteCallerMethod();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sanctionId = int.Parse(((Button)sender).Tag.ToString());
                // The id comes from a visible row, so it is expected to be in the list; if not,
                // sanctionView is null and the message line throws into the general catch.
                var sanctionView = _lstSanctionView.FirstOrDefault(c => c.SanctionId == sanctionId);
                var result = new TontinardMessageBox.TontinardYesNoMessageBox(
                    $"Souhaitez vous vraiment supprimer la sanction de {sanctionView.Display}?",
                    TontinardMessageBox.MessageType.Confirmation,
                    TontinardMessageBox.MessageButtons.YesNo).ShowDialog();
                if (result == false)
                {
                    return;
                }

                // Deletion happens only after confirmation; the list is then reloaded and the host
                // is notified.
                _cashflowRepository.DeleteSanction(sanctionId);
                FillSanctions();
                OnExecuteCallerMethod();
            }
            catch(TontinardDbActionNotAllowdException)
            {
                MessageBox.Show("Une sanction en cours de payment ne peut être supprimée!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }
    }
}
