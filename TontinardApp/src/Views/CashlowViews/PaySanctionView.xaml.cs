/*
 * Dialog that records payment of one of a customer's open sanctions. It follows the same sequence
 * as the loan repayment dialog: it loads the sanctions into the selector, sets the date to today
 * and can lock the selection to a given sanction id. On save, the Cashflow takes its group from a
 * separate repository lookup for sanction payments rather than from the sanction itself, and it
 * also carries the sanction's tontine id. A successful PaySanction call closes the dialog with a
 * true result.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Interaction logic for PaySanctionView.xaml
    /// </summary>
    public partial class PaySanctionView : Window, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PaySanctionView));
        private bool _disposed = false;
        private List<SanctionView> _lstOpenSanctionView;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;
        private readonly int _SanctionId;

        /// <summary>
        /// A sanctionId above zero preselects that sanction, locks the selector and prefills its
        /// remaining amount; zero or a negative id lets the user choose.
        /// </summary>
        public PaySanctionView(ICashflowRepository cashflowRepository, int customerId, int sanctionId)
        {
            // Controls must exist before SetInitialData fills them, so this call comes first.
            InitializeComponent();

            if (cashflowRepository == null)
            {
                throw new ArgumentNullException($"{nameof(cashflowRepository)} should not be null");
            }

            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;
            _SanctionId = sanctionId;

            SetInitialData();
        }

        #region Init Data

        private void SetInitialData()
        {
            _lstOpenSanctionView = _cashflowRepository.GetSanction(_CustomerId);
            CbxSanctions.ItemsSource = _lstOpenSanctionView;
            // Future dates are hidden in the calendar, and today is selected by default.
            DprCashflowDate.DisplayDateEnd = DateTime.Now;
            DprCashflowDate.SelectedDate = DateTime.Now;

            if (_SanctionId > 0)
            {
                // A sanction id not found among the loaded sanctions leaves sanctionView null, and
                // the RestAmount read below then throws from the constructor.
                var sanctionView = _lstOpenSanctionView.FirstOrDefault(sanc => sanc.SanctionId == _SanctionId);

                CbxSanctions.SelectedItem = sanctionView;
                CbxSanctions.IsEnabled = false;
                CbxSanctions.IsReadOnly = true;
                TbxAmount.Text = sanctionView.RestAmount.ToString();
            }
        }

        #endregion

        #region Events handlers
        private void BtnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only empty fields are rejected here; an amount that is not a number fails in
                // decimal.Parse and is reported through the general catch.
                if (string.IsNullOrEmpty(TbxAmount.Text) ||
                    string.IsNullOrEmpty(TbxComment.Text))
                {
                    MessageBox.Show("Tous les champs recquis ne sont pas renseignés!");
                    return;
                }

                var sanction = (SanctionView)CbxSanctions.SelectedItem;
                if (sanction == null)
                {
                    MessageBox.Show("Aucune dette n'a été selectionée!");
                    return;
                }

                // Building the object makes an extra repository call,
                // GetSanctionPaymentCashflowGroup, before PaySanction runs, so either call can
                // fail into the catches below.
                _cashflowRepository.PaySanction(new Cashflow
                {
                    Amount = decimal.Parse(TbxAmount.Text),
                    Comment = TbxComment.Text,
                    CashFlowDate = DprCashflowDate.SelectedDate ?? DateTime.Now,
                    CreationDate = DateTime.Now,
                    ModificationDate = DateTime.Now,
                    CreatedBy = MyProperties.Instance.ActivUserFullName,
                    ModifiedBy = MyProperties.Instance.ActivUserFullName,
                    CustomerId = _CustomerId,
                    CashflowGroupId = _cashflowRepository.GetSanctionPaymentCashflowGroup(_CustomerId),
                    SanctionId = sanction.SanctionId,
                    UserId = sanction.UserId,
                    TransferTyp = TransferTyp.I,
                    TransationReason = string.Format(Properties.Resource1.F_PAY_SANCTION, sanction.Reason),
                    TontineId = sanction.TontineId
                });
                // Only reached when PaySanction returned without throwing; the caller's ShowDialog
                // then returns true.
                DialogResult = true;
            }
            catch (TontinardDbActionNotAllowdException xcp)
            {
                MessageBox.Show("Cette action n'est pas autotisée. Le montant semble supérieur");
                _logger.Error("Cette action n'est pas autotisée. Le montant semble supérieur: ", xcp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Le paiement de la sanction n'a pas pu être enregistré: " + ex.Message);
                _logger.Error("Error when try to pay sanction", ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        } 
        #endregion

        #region Dispose and Destructor

        ~PaySanctionView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls do nothing once _disposed is set; the only cleanup is dropping the
        /// repository reference.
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
    }
}
