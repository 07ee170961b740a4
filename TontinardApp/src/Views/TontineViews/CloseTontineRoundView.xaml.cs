/*
 * A WPF dialog that closes one tontine round in two steps. The constructor loads the round, its
 * tontine and whether the tontine is classic from the repository, then fills two observable
 * collections bound to the participant list and the member combo box. Confirm sends every
 * participant row to CloseTontineRound and moves to the winner attribution tab. There the user
 * records a payout cashflow, plus an interest cashflow for non-classic tontines, by saving and
 * continuing or saving and closing. Closing marks the round Done through UpdateTontineRound and
 * sets DialogResult to true, which ends the window when it was opened with ShowDialog.
 */
using EnumsNET;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.TontineViews
{
    public partial class CloseTontineRoundView : Window, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Dispose so that a second call returns at once.
        /// </summary>
        private bool _disposed;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CloseTontineRoundView));

        /// <summary>
        /// Not readonly because Dispose sets it to null, so no handler may run on the window after
        /// disposal.
        /// </summary>
        private ITontineRepository _tontineRepository;

        /// <summary>
        /// Id of the round this window closes.
        /// </summary>
        private readonly int _TontineRoundId;
        /// <summary>
        /// Loaded once in the constructor; the handlers that mark the round Done re-read it by id
        /// instead of reusing this copy.
        /// </summary>
        private readonly TontineRound _tontineRound;
        private Tontine _tontine;
        /// <summary>
        /// Fixed at construction; chooses whether the interest field is shown, validated and
        /// saved, and whether the payout is a BENEFICAIRE or VENTE_TONTINE cashflow.
        /// </summary>
        private readonly bool IsTontineClassic;

        private string _TontineRoundReportTitle = "";

        /// <summary>
        /// Both collections are bound once as ItemsSource; the Fill methods clear and refill them
        /// in place so those bindings stay valid.
        /// </summary>
        private ObservableCollection<TontineRoundParticipantView> _lstTontineRoundParticipantView;
        private ObservableCollection<TontineParticipant> _lstTontineParticipant;

        #region Constructors

        public CloseTontineRoundView(ITontineRepository tontineRepository, int tontineRoundId)
        {
            // Must run first: every later step of the constructor touches named controls created
            // here.
            InitializeComponent();

            if (tontineRepository is null)
            {
                throw new ArgumentException($"{nameof(tontineRepository)} must not be null");
            }

            _tontineRepository = tontineRepository;
            _TontineRoundId = tontineRoundId;
            // Order matters: the round must be loaded first because the tontine lookup and the
            // classic check both use its TontineId.
            _tontineRound = _tontineRepository.GetTontineRoundById(_TontineRoundId);
            _tontine = _tontineRepository.GetTontineById(_tontineRound.TontineId);
            IsTontineClassic = _tontineRepository.IsStandartTontine(_tontineRound.TontineId);

            // Set through the property so that a PropertyChanged notification is raised for any
            // binding to the title.
            TontineRoundReportTitle = $"Cloturer le séance de cotisation du {_tontineRound.DayTimeDisplay}";

            _lstTontineRoundParticipantView = new ObservableCollection<TontineRoundParticipantView>();
            UserContributionsTatesMyListView.ItemsSource = _lstTontineRoundParticipantView;

            _lstTontineParticipant = new ObservableCollection<TontineParticipant>();
            CbxUsers.ItemsSource = _lstTontineParticipant;

            SetInitialData();

            // Assigned last, so bindings to TontineRoundReportTitle read the title that has
            // already been set.
            DataContext = this;
        }

        /// <summary>
        /// Fills both lists from the repository and adapts the form to the kind of tontine.
        /// </summary>
        private void SetInitialData()
        {
            FillTontineRoundParticipantView();
            FillTontineParticipantView();

            if (IsTontineClassic)
            {
                // Hidden for classic tontines; ValidateData and SaveTontineRoundCashflow read the
                // interest field only when the tontine is not classic.
                tbxAmountOfInterest.Visibility = Visibility.Collapsed;
            }
        }

        private void FillTontineRoundParticipantView()
        {
            _lstTontineRoundParticipantView.Clear();

            // Rows of this round only, looked up by round id.
            foreach (TontineRoundParticipantView roundParticipantView in _tontineRepository.GetTontineRoundParticipantView(_TontineRoundId))
            {
                _lstTontineRoundParticipantView.Add(roundParticipantView);
            }
        }

        private void FillTontineParticipantView()
        {
            _lstTontineParticipant.Clear();

            // Members of the whole tontine, offered in the combo box as the beneficiary or buyer.
            foreach (TontineParticipant tontineParticipant in _tontineRepository.GetTontineParticipants(_tontineRound.TontineId))
            {
                _lstTontineParticipant.Add(tontineParticipant);
            }
        }

        #endregion Constructors

        #region Properties

        public string TontineRoundReportTitle
        {
            get { return _TontineRoundReportTitle; }
            // Raises PropertyChanged only when the text actually changes.
            set
            {
                if (_TontineRoundReportTitle != value)
                {
                    _TontineRoundReportTitle = value;
                    OnPropertyChanged("TontineRoundReportTitle");
                }
            }
        }

        #endregion Properties

        #region PropertyChanged Region

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChanged Region

        #region Disposeable Region

        /// <summary>
        /// Both the finalizer and Dispose end in Dispose(bool), which only drops the repository
        /// reference.
        /// </summary>
        ~CloseTontineRoundView()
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

            if (!(_tontineRepository is null))
            {
                _tontineRepository = null;
            }

            _disposed = true;
        }

        #endregion Disposeable Region

        #region Events

        private void UserContributionsTatesMyListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Marks the round Done only when the cashflow was saved; if validation fails or saving
        /// throws, the round stays open and the window stays shown.
        /// </summary>
        private void BtnSaveAndCloturer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SaveTontineRoundCashflow())
                {
                    var tontineRound = _tontineRepository.GetTontineRoundById(_TontineRoundId);
                    tontineRound.Done = true;
                    _tontineRepository.UpdateTontineRound(tontineRound);

                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"La cloture de la séance a échouée: {ex.Message ?? ""}");

                _logger.Error("Something wrong occured when try to close the round", ex);
            }
        }

        /// <summary>
        /// Closes the round without recording any cashflow. A TontinardDbActionNotAllowdException
        /// is taken to mean the round is already closed, so the window still ends with DialogResult
        /// true.
        /// </summary>
        private void BtnCloseRound_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tontineRound = _tontineRepository.GetTontineRoundById(_TontineRoundId);
                tontineRound.Done = true;
                _tontineRepository.UpdateTontineRound(tontineRound);

                DialogResult = true;
            }
            catch (TontinardDbActionNotAllowdException)
            {
                MessageBox.Show("Cette séance est déja close.");
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"La cloture de la séance a échouée: {ex.Message ?? ""}");
                _logger.Error("Something wrong occured when try to close the round", ex);
            }
        }

        #endregion Events

        #region Internal functions

        /// <summary>
        /// Collects every failed rule into one message joined by line breaks; an empty string means
        /// the form is valid. For an amount of "-5" with no member selected, the result holds the
        /// greater-than-zero error and the missing-member error.
        /// </summary>
        private string ValidateData()
        {
            string errorMessage = "";

            if (string.IsNullOrEmpty(tbxAmount.Text) || !decimal.TryParse(tbxAmount.Text, out decimal amount))
            {
                errorMessage = "Le montant à attribuer est recquis";
            }

            // Stays 0 when the amount does not parse, which also skips the balance check below.
            decimal amountAllocated = 0;
            if (!string.IsNullOrEmpty(tbxAmount.Text) && decimal.TryParse(tbxAmount.Text, out amountAllocated)
                && amountAllocated <= 0)
            {
                errorMessage = $"{errorMessage}\nLe montant à attribuer doit être supérieur à zéro recquis";
            }

            if (!IsTontineClassic)
            {
                // Checks only that the interest text parses as a decimal; its value is not
                // compared with zero.
                if (string.IsNullOrEmpty(tbxAmountOfInterest.Text) || !decimal.TryParse(tbxAmountOfInterest.Text, out amount))
                {
                    errorMessage = $"{errorMessage}\nLe montant des interêts doit être au moins de 0";
                }
            }

            if (CbxUsers.SelectedItem == null)
            {
                errorMessage += "\n Le membre beneficiaire ou achéteur est recquis";
            }

            // Compares the amount with the tontine balance only when it is positive. With 500 in
            // the safe, an amount of 600 adds the over-balance message.
            if (amountAllocated > 0)
            {
                decimal amountInSafe = _tontineRepository.GetTontineSoldAmount(_tontineRound.TontineId);
                if (amountAllocated > amountInSafe)
                {
                    errorMessage += $"\n Le montant attribué {amountAllocated} {MyProperties.Instance.Currency} est superieur au montant en caisse {amountInSafe} {MyProperties.Instance.Currency}";
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Returns true only when validation passes and every cashflow has been created. On an
        /// already-closed round it sets DialogResult true, which ends the window, yet still returns
        /// false.
        /// </summary>
        private bool SaveTontineRoundCashflow()
        {
            try
            {
                string errorMessage = ValidateData();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(errorMessage);
                    return false;
                }

                // Classic tontines pay a BENEFICAIRE; others record a VENTE_TONTINE. The reason
                // text is the Description attribute of the enum value, read through EnumsNET.
                TontineCashflowType cashflowType = IsTontineClassic ? TontineCashflowType.BENEFICAIRE : TontineCashflowType.VENTE_TONTINE;
                // decimal.Parse gets the same text that ValidateData has already parsed. The
                // payout uses TransferTyp.O, while the interest row below uses TransferTyp.I.
                TontineRoundCashflow tontineRoundCashFlow = new TontineRoundCashflow
                {
                    Amount = decimal.Parse(tbxAmount.Text),
                    CreationDate = DateTime.Now,
                    TontineCashflowType = cashflowType,
                    TontineRoundId = _TontineRoundId,
                    TransationReason = cashflowType.AsString(EnumFormat.Description),
                    TransferTyp = TransferTyp.O,
                    UserId = (int)CbxUsers.SelectedValue,
                };

                // The payout and the interest row are written by two separate repository calls,
                // payout first.
                _tontineRepository.CreateTontineRoundCashflow(tontineRoundCashFlow);

                // The buyer of a non-classic tontine pays the interest in, as the same member.
                if (!IsTontineClassic)
                {
                    _tontineRepository.CreateTontineRoundCashflow(new TontineRoundCashflow
                    {
                        Amount = decimal.Parse(tbxAmountOfInterest.Text),
                        CreationDate = DateTime.Now,
                        TontineCashflowType = TontineCashflowType.INTERET_VENTE,
                        TontineRoundId = _TontineRoundId,
                        TransationReason = TontineCashflowType.INTERET_VENTE.AsString(EnumFormat.Description),
                        TransferTyp = TransferTyp.I,
                        UserId = tontineRoundCashFlow.UserId,
                    });
                }

                // Clears the inputs so that save-and-continue can record another entry in the same
                // round.
                ResetValues();
                return true;
            }
            catch (TontinardDbActionNotAllowdException)
            {
                MessageBox.Show("Cette séance est déja close.");
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"La cloture de la séance a échouée: {ex.Message ?? ""}");

                _logger.Error("Something wrong occured when try to close the round", ex);
            }

            return false;
        }

        private void ResetValues()
        {
            tbxAmount.Text = "";
            tbxAmountOfInterest.Text = "";
            CbxUsers.SelectedIndex = -1;
        }

        #endregion Internal functions

        /// <summary>
        /// The result is ignored: the window stays open for the next entry, and the fields are
        /// cleared only on success.
        /// </summary>
        private void BtnSaveAndContinue_Click(object sender, RoutedEventArgs e)
        {
            SaveTontineRoundCashflow();
        }

        /// <summary>
        /// Copies every row currently in the list view, including edits made in the list, and
        /// passes them to CloseTontineRound. It switches to the winner attribution tab only when
        /// that call succeeds.
        /// </summary>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var list = new List<TontineRoundParticipantView>();

                foreach (var item in UserContributionsTatesMyListView.Items)
                {
                    list.Add((TontineRoundParticipantView)item);
                }

                _tontineRepository.CloseTontineRound(list);
                WinnerAttribution.IsSelected = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"La création du rapport de cette séance a echoué: {ex.Message ?? ""}");

                _logger.Error("Something wrong occured when try to close the round", ex);
            }
        }
    }
}
