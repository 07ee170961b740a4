/*
 * A WPF dialog that creates a new tontine or updates an existing one from its form fields. The
 * constructor checks both repositories and stores the customer id, edit flag and tontine id.
 * SetInitilaData then fills the date range, the frequency and type lists and the penalty defaults,
 * and the window binds to itself for its title. On save, a Tontine built from the controls goes to
 * UpdateTontine in edit mode or to CreateTontine otherwise, and the dialog closes with true; any
 * exception is shown and logged, and the window stays open. The two penalty boxes reset each other
 * when they lose focus.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Windows;
using TontinardApp.Properties;
using TontinardApp.TontinardFiedValidationRule;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.TontineViews
{
    public partial class CreateNewTontineView : Window, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Makes Dispose run its body once, so a second call, or the finalizer after an explicit
        /// Dispose, does nothing.
        /// </summary>
        private bool _disposed;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(CreateNewTontineView));
        private RequiredFiedValidationRule? _RequiredFiedValidationRule;

        /// <summary>
        /// Backing field for CreateModifiedTitle; it stays empty until SetInitilaData assigns the
        /// resource text.
        /// </summary>
        private string _CreateModifiedTitle = "";

        /// <summary>
        /// Nullable because Dispose clears these references.
        /// </summary>
        private IAdministrationRepository? _administrationRepository;
        private ITontineRepository? _tontineRepository;
        /// <summary>
        /// Written as CustomerId on every tontine this window saves.
        /// </summary>
        private readonly int _CustomerId;
        /// <summary>
        /// Takes the field name as {0} and a detail message as {1}.
        /// </summary>
        private const string _notValidAttributStrFmt = "Le champ '{0}' n'est pas valide. {1}";
        /// <summary>
        /// Decides in BtnSave_Click between UpdateTontine and CreateTontine; _TontineId only takes
        /// effect when this is true.
        /// </summary>
        private readonly bool _IsEditMode;
        private readonly int _TontineId;

        #region Constructors

        public CreateNewTontineView(IAdministrationRepository administrationRepository, ITontineRepository tontineRepository,
            int customerId, bool isEditMode, int tontineId)
        {
            // Runs before the null checks, so the named controls already exist.
            InitializeComponent();

            if (administrationRepository is null)
            {
                // This is an ArgumentException rather than an ArgumentNullException, so callers
                // must catch this type.
                throw new ArgumentException($"{nameof(administrationRepository)} must not be null");
            }
            if (tontineRepository is null)
            {
                throw new ArgumentException($"{nameof(tontineRepository)} must not be null");
            }

            _administrationRepository = administrationRepository;
            _tontineRepository = tontineRepository;
            _RequiredFiedValidationRule = new RequiredFiedValidationRule();
            _CustomerId = customerId;
            _IsEditMode = isEditMode;
            _TontineId = tontineId;

            // Runs after the repositories are stored because it reads _tontineRepository to fill
            // the combo boxes.
            SetInitilaData();

            // Set last so the title binding reads the value SetInitilaData assigned.
            DataContext = this;
        }

        /// <summary>
        /// The start date can be picked only from today up to 24 months ahead.
        /// </summary>
        private void SetInitilaData()
        {
            CreateModifiedTitle = Resource1.CREATE_OR_MODIFIED_TONTINE_INFO;
            DprStartDate.DisplayDateStart = DateTime.Now;
            DprStartDate.SelectedDate = DateTime.Now;
            DprStartDate.DisplayDateEnd = DateTime.Now.AddMonths(24);

            // BtnSave_Click casts SelectedValue to int, so each list's value path must yield an
            // int id.
            CbxFrenquency.ItemsSource = _tontineRepository.GetFrequencies();
            CbxTontineType.ItemsSource = _tontineRepository.GetTontineTypes();
            // Both penalty fields start at 0 so the parses in BtnSave_Click have text to read.
            TbxSanctionAmount.Text = "0";
            TbxSanctionPercentage.Text = "0";
        }

        #endregion Constructors

        #region Properties

        public string CreateModifiedTitle
        {
            get { return _CreateModifiedTitle; }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same title twice
                // notifies once.
                if (_CreateModifiedTitle != value)
                {
                    _CreateModifiedTitle = value;
                    OnPropertyChanged("CreateModifiedTitle");
                }
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Nothing is validated before saving: an empty or non-numeric amount, or no type or
        /// frequency chosen, throws and is shown in the message box.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A saved tontine is always active and not terminated, with PaymentMode "NONE" and
                // the active user as owner. If no date is picked, StartDate falls back to now.
                // Each decimal.Parse uses the current culture's number format.
                Tontine tontine = new Tontine
                {
                    ContributionAmount = decimal.Parse(TbxContributionAmount.Text),
                    CustomerId = _CustomerId,
                    FrequencyId = (int)CbxFrenquency.SelectedValue,
                    IsActiv = true,
                    OwnerName = MyProperties.Instance.ActivUserFullName,
                    SanctionByFailureAmount = decimal.Parse(TbxSanctionAmount.Text),
                    SanctionByFailurePercent = decimal.Parse(TbxSanctionPercentage.Text),
                    StartDate = DprStartDate.SelectedDate ?? DateTime.Now,
                    TontineName = TbxTontineName.Text,
                    TontineTypeId = (int)CbxTontineType.SelectedValue,
                    Terminated = false,
                    PaymentMode = "NONE"
                };
                // In edit mode the tontine opened keeps its id and is updated, not created again.
                if (_IsEditMode)
                {
                    tontine.TontineId = _TontineId;
                    // The id is set just before this call so the repository can tell which record
                    // to update.
                    _tontineRepository.UpdateTontine(tontine);
                }
                else
                {
                    _tontineRepository.CreateTontine(tontine);
                }

                // Closes the window and returns true to the ShowDialog caller; this is reached
                // only when the repository call did not throw.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // The window stays open with the entered values, so the user can correct them and
                // save again.
                MessageBox.Show($"La tontine n'a pas ou être créée: {ex.Message ?? ""}");

                _logger.Error("Something wrong occured by the tontine creation", ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false without saving anything.
            DialogResult = false;
        }

        #endregion Events

        #region PropertyChanged Region

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChanged Region

        #region Disposeable Region

        /// <summary>
        /// Passes false, but Dispose(bool) ignores the flag and clears the same references either
        /// way.
        /// </summary>
        ~CreateNewTontineView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped because the cleanup has already run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Each step only sets a reference to null; nothing is closed or released.
            if (!(_RequiredFiedValidationRule is null))
            {
                _RequiredFiedValidationRule = null;
            }

            if (!(_administrationRepository is null))
            {
                _administrationRepository = null;
            }

            if (!(_tontineRepository is null))
            {
                _tontineRepository = null;
            }

            _disposed = true;
        }

        #endregion Disposeable Region

        /// <summary>
        /// The two penalty forms exclude each other: entering a positive percentage resets the
        /// fixed amount to 0.
        /// </summary>
        private void TbxSanctionPercentage_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty. "2.5" resets the amount to "0", while "0" or
            // "abc" leaves it unchanged.
            if (!string.IsNullOrEmpty(TbxSanctionPercentage.Text.Trim())
                && decimal.TryParse(TbxSanctionPercentage.Text, out decimal lPercentage) && lPercentage > 0)
            {
                TbxSanctionAmount.Text = "0";
            }
        }

        /// <summary>
        /// Entering a positive fixed amount resets the percentage to 0, e.g. amount 500 sets
        /// percentage to 0.
        /// </summary>
        private void TbxSanctionAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            // Zero, negative or non-numeric text leaves the percentage unchanged.
            if (!string.IsNullOrEmpty(TbxSanctionAmount.Text.Trim())
                && decimal.TryParse(TbxSanctionAmount.Text, out decimal lAmount) && lAmount > 0)
            {
                TbxSanctionPercentage.Text = "0";
            }
        }
    }
}
