/*
 * Manages the rounds of one tontine in a grid: adding a dated round, deleting one, and closing one
 * through CloseTontineRoundView. The grid is bound once to an ObservableCollection, which
 * FillTontineRounds empties and reloads from the repository after every change. After a close, the
 * control raises ExecuteCallerMethod so its host can refresh. Dispose only drops the repository
 * references; it releases nothing else.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.TontinardMessageBox;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.TontineViews
{
    /// <summary>
    /// Logique d'interaction pour TontineRoundsUC.xaml
    /// </summary>
    public partial class TontineRoundsUC : UserControl, IDisposable
    {
        /// <summary>
        /// Makes a second Dispose, or the finalizer after an explicit Dispose, do nothing.
        /// </summary>
        bool _disposed;
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private ITontineRepository _tontineRepository;
        private readonly int _TontineId, _CustomerId;
        /// <summary>
        /// Bound once as the grid's ItemsSource and refilled in place, so the binding never has to
        /// be reset.
        /// </summary>
        private ObservableCollection<TontineRound> _lstTontineRound;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(TontineRoundsUC));

        /// <summary>
        /// Raised after a round has been closed, so the host can recompute the balances it displays.
        /// </summary>
        public event EventHandler ExecuteCallerMethod;
        protected virtual void OnExecuteCallerMethod()
        {
            // With no subscriber, nothing is raised.
            ExecuteCallerMethod?.Invoke(this, EventArgs.Empty);
        }

        public TontineRoundsUC(IAdministrationRepository administrationRepository, ICashflowRepository cashflowRepository,
                               ITontineRepository tontineRepository, int customerId, int tontineId)
        {
            InitializeComponent();

            if (administrationRepository == null)
            {
                throw new ArgumentNullException("administrationRepository should not be null");
            }
            if (cashflowRepository == null)
            {
                throw new ArgumentNullException("cashflowRepository should not be null");
            }
            if (tontineRepository == null)
            {
                throw new ArgumentNullException("tontineRepository should not be null");
            }
            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _tontineRepository = tontineRepository;
            _TontineId = tontineId;
            _CustomerId = customerId;
            _lstTontineRound = new ObservableCollection<TontineRound>();
            // Bound before the first fill, so the initial rounds show straight away.
            tontineRoundsGrid.ItemsSource = _lstTontineRound;
            DprDay.SelectedDate = DateTime.Now;
            FillTontineRounds();
        }

        private void FillTontineRounds()
        {
            // Cleared and re-added, so the grid shows exactly the repository's list in its order.
            _lstTontineRound.Clear();
            foreach (TontineRound item in _tontineRepository.GetTontineRounds(_TontineId))
            {
                _lstTontineRound.Add(item);
            }
        }

        private void ResetValues()
        {
            DprDay.SelectedDate = DateTime.Now;
            tbxTimeOfDay.Text = "";
            tbxLocation.Text = "";
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // The time must parse as a TimeSpan; "19:30" gives 19 h 30 min, while "19h30" fails
            // and shows the warning.
            if (DprDay.SelectedDate == null || !TimeSpan.TryParse(tbxTimeOfDay.Text, out TimeSpan lTimeOfDay))
            {
                new TontinardYesNoMessageBox("Le jour et l'heure (hh:mm) du tour sont recquis", MessageType.Warning, MessageButtons.Ok)
                .ShowDialog();
                return;
            }
            try
            {
                _tontineRepository.CreateTontineRound(new TontineRound()
                {
                    Day = DprDay.SelectedDate.Value.Date,
                    TimeOfDay = lTimeOfDay,
                    Location = tbxLocation.Text,
                    Done = false,
                    TontineId = _TontineId
                });
                // Runs only after a successful create; on failure the fields keep their input for
                // another try.
                ResetValues();
                FillTontineRounds();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't create tontine round: ", ex);
            }
        }

        /// <summary>
        /// The repository refuses to delete a round that is already done; its message is shown.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            TontineRound lTontineRound = tontineRoundsGrid.SelectedItem as TontineRound;
            if (lTontineRound == null)
            {
                new TontinardYesNoMessageBox("Selectionez le tour à supprimer.", MessageType.Error, MessageButtons.Ok)
                .ShowDialog();
                return;
            }
            try
            {
                // The list is reloaded only when the delete went through.
                _tontineRepository.DeleteTontineRound(lTontineRound.TontineRoundId);
                FillTontineRounds();
            }
            catch (TontinardDbActionNotAllowdException ex)
            {
                // The repository's refusal is shown as a warning and not logged, unlike unexpected
                // errors.
                new TontinardYesNoMessageBox(ex.Message, MessageType.Warning, MessageButtons.Ok)
                .ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't delete tontine round: ", ex);
            }
        }

        private void BtnCloseRound_Click(object sender, RoutedEventArgs e)
        {
            TontineRound lTontineRound = tontineRoundsGrid.SelectedItem as TontineRound;
            if (lTontineRound == null)
            {
                new TontinardYesNoMessageBox("Selectionez le tour à clôturer.", MessageType.Error, MessageButtons.Ok)
                .ShowDialog();
                return;
            }
            try
            {
                // The dialog's result is ignored, so the list is reloaded and the event raised
                // whether the user confirmed or cancelled; the using block disposes the dialog
                // once it closes.
                using (CloseTontineRoundView lCloseTontineRoundView = new CloseTontineRoundView(_tontineRepository, lTontineRound.TontineRoundId))
                {
                    lCloseTontineRoundView.ShowDialog();
                }
                FillTontineRounds();
                // Raised after the reload, so the host and this grid read the same state.
                OnExecuteCallerMethod();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't close tontine round: ", ex);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// This only drops the repository references; whoever created them still owns them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // The disposing flag is not consulted, so the finalizer path clears the same
            // references.
            _administrationRepository = null;
            _cashflowRepository = null;
            _tontineRepository = null;
            _disposed = true;
        }

        ~TontineRoundsUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running later, since the references are already cleared.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
