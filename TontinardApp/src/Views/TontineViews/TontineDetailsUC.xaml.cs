/*
 * A WPF user control that shows one tontine: its name, three balances, and two tabs hosting the
 * rounds control and the participants control. The constructor checks its arguments, builds both
 * child controls, subscribes to their ExecuteCallerMethod event and loads the balances, so any
 * change a child reports leads to a fresh balance query. The balances are exposed as strings
 * carrying the currency, through properties that raise PropertyChanged and bind against this
 * control as data context. Two buttons delete the tontine: one deletes it directly, asking for
 * confirmation only when transactions exist, and the other first generates and archives a PDF
 * report. Both then ask the main window to show a new TontineUC page.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;
using TtnReport;
using TtnReport.Impl;

namespace TontinardApp.Views.TontineViews
{
    /// <summary>
    /// Logique d'interaction pour TontineDetailsUC.xaml
    /// </summary>
    public partial class TontineDetailsUC : UserControl, IDisposable, INotifyPropertyChanged
    {
        bool _disposed;
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private ITontineRepository _tontineRepository;
        private readonly int _CustomerId;
        /// <summary>
        /// The tontine being shown; its TontineId keys every repository call here and is passed to
        /// both child controls.
        /// </summary>
        private readonly Tontine _Tontine;

        /// <summary>
        /// Child controls created in SetInitialData and disposed together with this control.
        /// </summary>
        private TontineRoundsUC mTontineRoundsUC = null;
        private ManageTontineParticipantsUC mManageTontineParticipantsUC = null;

        /// <summary>
        /// The backing fields start empty, so the labels stay blank until the first balance load
        /// succeeds.
        /// </summary>
        private string _CurrentTontineSold = "";
        private string _SoldSanctionPay = "";
        private string _SoldInterest = "";
        private string _CurrentTontineName = "";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(TontineDetailsUC));

        public TontineDetailsUC(IAdministrationRepository administrationRepository,
                                ICashflowRepository cashflowRepository,
                                ITontineRepository tontineRepository, int customerId, Tontine tontine)
        {
            InitializeComponent();

            // customerId is not checked; only the references are.
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository must not be null");
            }
            if (cashflowRepository == null)
            {
                throw new ArgumentException("cashflowRepository must not be null");
            }
            if (tontineRepository == null)
            {
                throw new ArgumentException("tontineRepository must not be null");
            }
            if (tontine == null)
            {
                throw new ArgumentException("tontine must not be null");
            }

            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _tontineRepository = tontineRepository;
            _Tontine = tontine;
            _CustomerId = customerId;

            // SetInitialData catches its own errors, so construction still completes and the
            // control is shown.
            SetInitialData();

            DataContext = this;
        }

        private void SetInitialData()
        {
            // A failure at any point leaves the later steps undone, for example the participants
            // tab or the balances, and it is shown and logged. The control is still displayed.
            try
            {
                mTontineRoundsUC = new TontineRoundsUC(_administrationRepository, _cashflowRepository, _tontineRepository, _CustomerId, _Tontine.TontineId);
                // Both children notify through the same handler, so any change to a round or a
                // participant reloads the three balances.
                mTontineRoundsUC.ExecuteCallerMethod += RefreshTontineDetailsUI;
                TontineRoundsTabItem.Content = mTontineRoundsUC;

                mManageTontineParticipantsUC = new ManageTontineParticipantsUC(_administrationRepository, _tontineRepository, _CustomerId, _Tontine.TontineId);
                mManageTontineParticipantsUC.ExecuteCallerMethod += RefreshTontineDetailsUI;
                TontinaParticipantsTabItem.Content = mManageTontineParticipantsUC;

                // The name is taken once from the tontine passed in and is not reloaded from the
                // repository.
                CurrentTontineName = _Tontine.TontineName;
                RefreshCurrentTontineSoldAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Une erreur est survenue lors de votre requête: " + (ex.Message ?? ""));
                _logger.Error("Init data error: ", ex);
            }
        }

        /// <summary>
        /// Matches the EventHandler signature of the child events; the sender and the arguments are
        /// not used.
        /// </summary>
        protected void RefreshTontineDetailsUI(object sender, EventArgs e)
        {
            RefreshCurrentTontineSoldAmount();
        }

        /// <summary>
        /// Runs three separate repository queries and formats each as the amount, a space and the
        /// currency; for example, a balance of 1500 with currency X gives "1500 X". When this runs
        /// through the participants control's event, an exception here is caught by that control's
        /// save or delete handler.
        /// </summary>
        private void RefreshCurrentTontineSoldAmount()
        {
            Decimal lTontineSold = _tontineRepository.GetTontineSoldAmount(_Tontine.TontineId);
            Decimal lTontineSoldSanction = _tontineRepository.GetTontineSoldOfSanctionPay(_Tontine.TontineId);
            Decimal lTontineSoldInterest = _tontineRepository.GetTontineSoldOfInterestAmount(_Tontine.TontineId);

            CurrentTontineSold = $"{lTontineSold} {MyProperties.Instance.Currency}";
            SoldSanctionPay = $"{lTontineSoldSanction.ToString()} {MyProperties.Instance.Currency}";
            SoldInterest = $"{lTontineSoldInterest.ToString()} {MyProperties.Instance.Currency}";
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the text differs, so reassigning an
        /// identical balance sends no notification; the other three properties follow the same
        /// pattern.
        /// </summary>
        public string CurrentTontineSold
        {
            get
            {
                return _CurrentTontineSold;
            }

            set
            {
                if (_CurrentTontineSold != value)
                {
                    _CurrentTontineSold = value;
                    OnPropertyChanged("CurrentTontineSold");
                }
            }
        }

        public string SoldSanctionPay
        {
            get
            {
                return _SoldSanctionPay;
            }

            set
            {
                if (_SoldSanctionPay != value)
                {
                    _SoldSanctionPay = value;
                    OnPropertyChanged("SoldSanctionPay");
                }
            }
        }

        public string SoldInterest
        {
            get
            {
                return _SoldInterest;
            }

            set
            {
                if (_SoldInterest != value)
                {
                    _SoldInterest = value;
                    OnPropertyChanged("SoldInterest");
                }
            }
        }

        public string CurrentTontineName
        {
            get
            {
                return _CurrentTontineName;
            }

            set
            {
                if (_CurrentTontineName != value)
                {
                    _CurrentTontineName = value;
                    OnPropertyChanged("CurrentTontineName");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when at least one handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IDisposable Support
        /// <summary>
        /// When disposing is true, the child controls are disposed first; the administration and
        /// cashflow references are dropped on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                if (mTontineRoundsUC != null)
                {
                    mTontineRoundsUC.Dispose();
                }
                if (mManageTontineParticipantsUC != null)
                {
                    mManageTontineParticipantsUC.Dispose();
                }
            }
            if (_administrationRepository != null)
            {
                _administrationRepository = null;
            }
            if (_cashflowRepository != null)
            {
                _cashflowRepository = null;
            }
            _disposed = true;
        }

        /// <summary>
        /// The finalizer path passes false, which skips disposing the child controls.
        /// </summary>
        ~TontineDetailsUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private void DeleteTontine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Confirmation is asked only when transactions exist; without transactions the
                // tontine is deleted straight away.
                if (_tontineRepository.ExistsTontineTransaction(_Tontine.TontineId)) {
                    TontinardYesNoMessageBox lTnMsgBox = new TontinardYesNoMessageBox("Des transactions ont déja été éffectuées pour cette tontine. Voulez vraiment la supprimer?",
                                                                                        MessageType.Confirmation, MessageButtons.YesNo);
                    // Only an explicit false result cancels; a null dialog result lets the
                    // deletion go ahead.
                    if (lTnMsgBox.ShowDialog() == false) return;
                }
                // Navigation follows the deletion and casts the hosting window to MainWindow; if
                // that cast fails, the catch block runs after the tontine is already gone.
                _tontineRepository.DeleteTontine(_Tontine.TontineId);
                ((MainWindow)Window.GetWindow(this)).ChangePage(new TontineUC(_administrationRepository,
                                                                _cashflowRepository,
                                                                _tontineRepository,
                                                                _CustomerId));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Une erreur est survenue lors de votre requête: " + (ex.Message ?? ""));
                _logger.Error("Error when try to delete tontine: ", ex);
            }
        }

        private void BtnCloseTontine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asked every time, whether or not transactions exist.
                TontinardYesNoMessageBox lTnMsgBox = new TontinardYesNoMessageBox("Cette opération va génerer et archiver le rapport final de cette tontine et la supprimer. Souhaitez vous continuer?",
                                                                                    MessageType.Confirmation, MessageButtons.YesNo);
                if (lTnMsgBox.ShowDialog() == false) return;
                // The report object is disposed when the block ends, including when an exception
                // is thrown.
                using (TtnRdlcReport lReport = new TtnRdlcReport(_administrationRepository,
                                                                            _cashflowRepository,
                                                                            _tontineRepository,
                                                                            _CustomerId,
                                                                            MyProperties.Instance.Currency,
                                                                            TontinardUtils.APPLICATION_REPORT_ROOT_DIR))
                {
                    // The report is built from live data, the archive record stores the returned
                    // path, and only then is the tontine deleted, so a failure in the report or
                    // the archive step leaves the tontine in place.
                    string lReportPath = lReport.CreateTontinePdfReport(_Tontine.TontineId);
                    _administrationRepository.CreateReport(new ReportArchiv()
                    {
                        CustomerId = _CustomerId,
                        Description = "Tontine Report",
                        ReportDate = DateTime.Now,
                        ReportFilePath = lReportPath
                    });
                    _tontineRepository.DeleteTontine(_Tontine.TontineId);
                    ((MainWindow)Window.GetWindow(this)).ChangePage(new TontineUC(_administrationRepository,
                                                                _cashflowRepository,
                                                                _tontineRepository,
                                                                _CustomerId));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Une erreur est survenue lors de votre requête: " + (ex.Message ?? ""));
                _logger.Error("Error when try to delete tontine: ", ex);
            }
        }
    }
}
