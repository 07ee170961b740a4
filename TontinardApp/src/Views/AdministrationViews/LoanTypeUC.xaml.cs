/*
 * Manages the loan types of one customer through a grid and an edit form. The grid and the
 * period-type combo box are bound once to two ObservableCollections, which FillLoanType clears and
 * refills from the repository after each save or delete. The ID text box chooses the mode: empty
 * means a new loan type is created, a value means the matching loaded row is updated. Selecting a
 * grid row copies it into the form, and ResetEntryFields empties the form again.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.ModelViews;
using TontinardApp.Properties;
using TontinardApp.TontinardFiedValidationRule;
using TontinardApp.TontinardMessageBox;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.AdministrationViews
{
    /// <summary>
    /// Interaction logic for LoanTypeUC.xaml
    /// </summary>
    public partial class LoanTypeUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoanTypeUC));

        private IAdministrationRepository _administrationRepository;
        private ObservableCollection<LoanTypeModelView> _lstLoanTypes;
        private ObservableCollection<PeriodType> _lstPeriodType;
        /// <summary>
        /// Fixes which customer's loan types are listed and which customer new ones are created
        /// for.
        /// </summary>
        private readonly int _CustomerId;

        public LoanTypeUC(IAdministrationRepository administrationRepository, int inCustomerId)
        {
            InitializeComponent();
            _administrationRepository = administrationRepository;
            _lstLoanTypes = new ObservableCollection<LoanTypeModelView>();
            _lstPeriodType = new ObservableCollection<PeriodType>();
            _CustomerId = inCustomerId;

            // The same collection instances are kept for the whole lifetime, so later Clear and
            // Add calls update the grid and combo box through collection change notifications.
            LoanTypeGrid.ItemsSource = _lstLoanTypes;
            CbxPeriodType.ItemsSource = _lstPeriodType;
            FillLoanType();
        }

        /// <summary>
        /// Fill gird
        /// </summary>
        private void FillLoanType()
        {
            try
            {
                // Clearing first stops repeated reloads from adding duplicate rows.
                _lstLoanTypes.Clear();
                foreach (var entry in _administrationRepository.GetLoanTypeByCustomer(_CustomerId))
                {
                    _lstLoanTypes.Add(new LoanTypeModelView
                    {
                        ShortDescription = entry.ShortDescription,
                        RepaymentPeriodValue = entry.RepaymentPeriodValue,
                        CustomerId = entry.CustomerId,
                        InterestRateInPercent = entry.InterestRateInPercent,
                        IsActiv = entry.IsActiv,
                        LoanTypeId = entry.LoanTypeId,
                        PeriodTypeId = entry.PeriodTypeId
                    }) ;
                }

                _lstPeriodType.Clear();
                foreach (var entry in _administrationRepository.GetPeriodTypes())
                {
                    _lstPeriodType.Add(new PeriodType
                    {
                        PeriodTypeId = entry.PeriodTypeId,
                        Description = entry.Description
                    });
                }
            }
            catch(Exception ex)
            {
                // Load errors are only logged; the user sees an empty or partial grid with no
                // message.
                _logger.Error("Erro when fill loantype grid", ex);
            }
        }

        /// <summary>
        /// Setze les inputs fields du LoanType Tabelle bei SelectionChanged
        /// </summary>
        /// <param name="data"></param>
        public void setSelectedData(LoanTypeModelView data)
        {
            try
            {
                // A null selection leaves the form unchanged.
                if (data != null)
                {
                    tbxID.Text = data.LoanTypeId.ToString();
                    tbxDescription.Text = data.ShortDescription.ToString();
                    tbxInterestRateInPercent.Text = data.InterestRateInPercent.ToString();
                    tbxRepaymentPeriodValue.Text = data.RepaymentPeriodValue.ToString();
                    // Null when the row's PeriodTypeId is not among the loaded period types, which
                    // leaves the combo box with no selection.
                    CbxPeriodType.SelectedItem = _lstPeriodType.FirstOrDefault<PeriodType>(entry => entry.PeriodTypeId == data.PeriodTypeId);
                    cbxIsAtiv.IsChecked = data.IsActiv;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("cant not select entry", ex);
            }

        }

        /// <summary>
        /// Überarbeite Daten
        /// </summary>
        private void SaveData()
        {
            try
            {
                // The record to update is found in the loaded list by the id shown in the
                // read-only ID box; a missing id makes loanType null and the update fails into the catch.
                var id = Convert.ToInt32(tbxID.Text);
                // The update changes the LoanTypeModelView object that sits in the grid's
                // collection before it is sent to the repository.
                LoanTypeModelView loanType = _lstLoanTypes.FirstOrDefault<LoanTypeModelView>(entry => entry.LoanTypeId == id);

                loanType.ShortDescription = tbxDescription.Text;
                // IsValidData only ran TryParse; Parse here throws on text that TryParse turned
                // into 0, ending in the catch.
                loanType.InterestRateInPercent = decimal.Parse(tbxInterestRateInPercent.Text);
                loanType.RepaymentPeriodValue = int.Parse(tbxRepaymentPeriodValue.Text);
                loanType.PeriodTypeId = ((PeriodType)CbxPeriodType.SelectedItem).PeriodTypeId;
                loanType.IsActiv = Convert.ToBoolean(cbxIsAtiv.IsChecked);

                _administrationRepository.UpdateLoanType(loanType);
            }
            catch (Exception ex)
            {
                string errMessage = ex?.Message ?? "";
                MessageBox.Show("Erreur d'actualisation des données: " + errMessage);
                _logger.Error("Erreur d'actualisation des données: ", ex);
            }

            // Runs after a failed update as well, so the entered values are discarded either way.
            ResetEntryFields();
        }

        /// <summary>
        /// Setze les Einabe Felder auf Standard 
        /// </summary>
        private void ResetEntryFields()
        {
            tbxID.Text = "";
            tbxDescription.Text = "";
            tbxInterestRateInPercent.Text = "";
            tbxRepaymentPeriodValue.Text = "";
            CbxPeriodType.SelectedIndex = -1;
            // Active is the default for the next entry.
            cbxIsAtiv.IsChecked = true;
        }

        /// <summary>
        /// Fügen neuen Entry
        /// </summary>
        public void AddData()
        {
            try
            {
                // IsActiv is always true on creation; the checkbox is ignored here.
                _administrationRepository.CreateLoanTyp(new LoanType
                {                    
                    ShortDescription = tbxDescription.Text,
                    InterestRateInPercent = decimal.Parse(tbxInterestRateInPercent.Text),
                    RepaymentPeriodValue = int.Parse(tbxRepaymentPeriodValue.Text),
                    PeriodTypeId = ((PeriodType)CbxPeriodType.SelectedItem).PeriodTypeId,
                    IsActiv = true,
                    CustomerId = _CustomerId
                });

                ResetEntryFields();
            }
            catch (Exception ex)
            {
                string errMessage = ex?.Message ?? "";
                MessageBox.Show("Erreur d'insertion: " + errMessage);
                _logger.Error("Erreur d'insertion", ex);
            }
        }

        /// <summary>
        /// Gerne Save Knopf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValidData())
            {
                return;
            }

            // An empty ID means nothing was selected from the grid, so the form is a new record.
            if (String.IsNullOrEmpty(tbxID.Text))
            {
                AddData();
            }
            else
            {
                SaveData();
            }

            // Reloads after both paths, even when the repository call failed, so the grid shows
            // what is stored.
            FillLoanType();
        }

        /// <summary>
        /// Gerne Tabelle SelectionChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoanTypeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem becomes null when a reload clears the collection; that case is skipped.
            if (LoanTypeGrid.SelectedItem != null)
            {
                LoanTypeModelView selectedLoanType = (LoanTypeModelView)LoanTypeGrid.SelectedItem;
                setSelectedData(selectedLoanType);
            }
        }

        /// <summary>
        /// Lösche Daten
        /// </summary>
        public void DeleteData(int id)
        {
            try
            {
                // If the id is not in the loaded list, loanType is null and reading
                // ShortDescription throws into the catch before any dialog opens.
                var loanType = _lstLoanTypes.FirstOrDefault<LoanTypeModelView>(t => t.LoanTypeId == id);
                // If the id is not in the loaded list, loanType is null and reading ShortDescription
                // throws before the dialog opens.
                TontinardYesNoMessageBox dialog = new TontinardYesNoMessageBox(String.Format("Souhaitez vous vraiment supprimer le type de prêt: {0}?", loanType.ShortDescription), MessageType.Confirmation, MessageButtons.YesNo);
                var dr = dialog.ShowDialog();

                // ShowDialog returns a nullable bool; only an explicit false cancels the delete.
                if (dr == false)
                {
                    return;
                }
                _administrationRepository.DeleteLoanType(id);
            }
            catch (Exception ex)
            {
                string errMessage = ex?.Message ?? "";
                MessageBox.Show("Erreur de suppression: " + errMessage);
                _logger.Error("Erreur de suppresion: ", ex);
            }
        }

        /// <summary>
        /// Prüft die Eingabe Daten 
        /// </summary>
        /// <returns>true wenn es keine Problem gibt sonst False</returns>
        private bool IsValidData()
        {
            // A failed TryParse leaves 0; for the interest rate 0 is inside the allowed 0–100
            // range, so unparsable rate text such as "abc" passes this check and fails later in
            // Parse.
            decimal interesRate;
            decimal.TryParse(tbxInterestRateInPercent.Text, out interesRate);
            int repaymentPeriod;
            // Example: "12" gives 12 and passes; "0", "101" or unparsable text give a value
            // outside 1–100 and fail.
            int.TryParse(tbxRepaymentPeriodValue.Text, out repaymentPeriod);

            RequiredFiedValidationRule reqRuleShortDescription = new RequiredFiedValidationRule();
            var ReqResultShortDescription = reqRuleShortDescription.Validate(tbxDescription.Text, System.Globalization.CultureInfo.InvariantCulture);


            // All four conditions must hold; one shared message is shown whatever fails.
            if (ReqResultShortDescription.IsValid &&
               interesRate >= 0 && interesRate <= 100 &&
               repaymentPeriod > 0 && repaymentPeriod <= 100 &&
               CbxPeriodType.SelectedItem != null)
            {
                return true;
            }

            MessageBox.Show(Resource1.INVALID_DATA, Resource1.WARNING_BOX_TITLE);
            return false;
        }

        /// <summary>
        /// Gerne Löschen Knopf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(tbxID.Text))
            {
                // Convert.ToInt32 throws outside DeleteData's try if the ID text is not a number.
                DeleteData(Convert.ToInt32(tbxID.Text));
            }
            else
            {
                MessageBox.Show(Resource1.NO_RECORD_SELECTED, Resource1.WARNING_BOX_TITLE);
            }

            // Reload and reset run after both branches, including a cancelled delete.
            FillLoanType();
            ResetEntryFields();
        }

    }
}
