/*
 * Lists the current customer's cashflow groups (funds) in a grid and edits them through a small
 * form. The grid is bound to an ObservableCollection that is refilled from the repository after
 * each save or delete. Selecting a row copies it into the form, and the hidden ID text box then
 * acts as the mode switch: empty means create, a value means update or delete that row. System
 * funds are guarded: the sanction fund can be neither edited nor deleted, while the member-fees
 * fund can only be edited.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Properties;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo;
using TontinardStandaloneDB.Repo.Interface;
using log4net;
using System.Globalization;
using TontinardApp.TontinardMessageBox;

namespace TontinardApp.Views.AdministrationViews
{
    /// <summary>
    /// Interaction logic for CashflowGroupUC.xaml
    /// </summary>
    public partial class CashflowGroupUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CashflowGroupUC));

        private IAdministrationRepository _administrationRepository;
       
        /// <summary>
        /// Shared by the grid and the save and delete handlers, which look up the edited record
        /// here by id instead of asking the repository.
        /// </summary>
        private ObservableCollection<CashflowGroup> _lstCashflowGroups;
        private readonly int _CustomerId;
        private readonly bool _IsPublicCustomer;

        public CashflowGroupUC(IAdministrationRepository administrationRepository,int inCustomerId, bool isPublicCustomer)
        {
            InitializeComponent();
            _administrationRepository = administrationRepository;
            _lstCashflowGroups = new ObservableCollection<CashflowGroup>();
            _CustomerId = inCustomerId;
            _IsPublicCustomer = isPublicCustomer;
            // The grid is bound once; later reloads clear and refill this same collection so the
            // grid updates without rebinding.
            cashfloGroupGrid.ItemsSource = _lstCashflowGroups;
            FillCashflowGroup();
        }
        private void FillCashflowGroup()
        {
            try
            {
                // Clearing first keeps reloads from duplicating rows; if the repository throws
                // part way, the grid keeps only the rows added before the failure.
                _lstCashflowGroups.Clear();
                foreach (CashflowGroup cashflowGroup in _administrationRepository.GetCashflowGroupByCustomer(_CustomerId,_IsPublicCustomer))
                {
                    _lstCashflowGroups.Add(cashflowGroup);
                }

            }catch(Exception ex)
            {
                _logger.Error("Erro when fill cashlfowgroup grid", ex);
            }
        }
        /// <summary>
        /// Set selected data into selected grid row and set the form data
        /// </summary>
        /// <param name="data"></param>
        public void setSelectedData(CashflowGroup data)
        {
            try
            {
                // A null item, as when a reload clears the grid's selection, leaves the form
                // untouched.
                if (data != null)
                {
                    tbxID.Text = data.CashflowGroupId.ToString();
                    // A null Name or Description throws here; the catch logs it and the form keeps
                    // any fields already filled.
                    tbxName.Text = data.Name.ToString();
                    tbxDescription.Text = data.Description.ToString();
                    cbxIsAtiv.IsChecked = data.IsActiv;
                }
            }catch(Exception ex)
            {
                _logger.Error("cant not select entry", ex);
            }
        }
        private void SaveData()
        {
            try
            {
                // tbxID is filled only by setSelectedData, so it holds the id of a row loaded into
                // _lstCashflowGroups.
                int idValue = Convert.ToInt32(tbxID.Text);
                var currentCashflowGroup = _lstCashflowGroups.FirstOrDefault(c => c.CashflowGroupId == idValue);
                // Only the sanction fund is blocked here. The member-fees fund can be edited and is
                // protected only from deletion.
                if (currentCashflowGroup.IsSystemSanctionFond)
                {
                    System.Windows.MessageBox.Show(Resource1.NO_DEL_SYSTEM_CONFIGURATION, Resource1.WARNING_BOX_TITLE);
                }
                else
                {
                    currentCashflowGroup.Description = tbxDescription.Text;
                    currentCashflowGroup.Name = tbxName.Text;
                    // IsChecked is a nullable bool; comparing with true turns an indeterminate box
                    // into false.
                    currentCashflowGroup.IsActiv = cbxIsAtiv.IsChecked == true;
                    // Only Name, Description and IsActiv are copied from the form; every other
                    // property keeps its loaded value.
                    _administrationRepository.UpadateCashflowGroup(currentCashflowGroup);
                }

            }
            catch(Exception ex)
            {
                string message = ex?.Message ?? "";
                System.Windows.MessageBox.Show("Erreur d'actualisation des données: "+message);
                _logger.Error("Erreur d'actualisation des données: ", ex);
            }
            // Runs after a successful update, a refused edit of the sanction fund and a failed
            // update alike, so the form is always cleared.
            ResetEntryFields();

        }
        private void ResetEntryFields()
        {
            tbxID.Text = "";
            tbxDescription.Text = "";
            tbxName.Text = "";
            cbxIsAtiv.IsChecked = false;
        }

        /// <summary>
        /// New funds are always created active with the control's customer id, whatever the check
        /// box shows.
        /// </summary>
        public void AddData()
        {
            try
            {
                CashflowGroup inData = new CashflowGroup();
                inData.Description = tbxDescription.Text;
                inData.Name = tbxName.Text;
                inData.IsActiv = true;
                inData.CustomerId = _CustomerId;
                _administrationRepository.CreateCashflowGroup(inData);
                // Reached only on success, so after a failed insert the user keeps the typed
                // values.
                ResetEntryFields();
            }
            catch (Exception ex)
            {
                string message = ex?.Message ?? "";
                System.Windows.MessageBox.Show("Erreur d'insertion: " + message);
                _logger.Error("Erreur d'insertion",ex);
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before the mode is picked, so both add and update require a name and
            // a description.
            if (!IsValidData()) return;
            if (string.IsNullOrEmpty(tbxID.Text))
            {
                AddData();
            }
            else
            {
                SaveData();
            }
            // Reloads after every add or update attempt, including failed ones, so the grid
            // matches the repository.
            FillCashflowGroup();
        }

        private void cashfloGroupGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cashfloGroupGrid.SelectedItem != null)
            {
                var item = (CashflowGroup)cashfloGroupGrid.SelectedItem;
                setSelectedData(item);
            }
        }
        /// <summary>
        /// Does not reload the list; BtnDelete_Click refreshes the grid afterwards.
        /// </summary>
        public void DeleteData(int id)
        {

            try
            {
                _administrationRepository.DeleteCashflowGroup(id);
            }
            catch (Exception ex)
            {
                string message = ex?.Message ?? "";
                System.Windows.MessageBox.Show("Erreur de suppression: " + message);
                _logger.Error("Erreur de suppresion: ",ex);
            }
        }

        private bool IsValidData()
        {
            // Two instances of the same required-field rule check the two text boxes; either
            // failing gives one shared warning.
            var descriptionValidationRule =
                new TontinardFiedValidationRule.RequiredFiedValidationRule();
            var nameValidationRule =
               new TontinardFiedValidationRule.RequiredFiedValidationRule();

            var isValidDescription = descriptionValidationRule.Validate(tbxDescription.Text, CultureInfo.InvariantCulture)
                .IsValid;

            var isValidName = nameValidationRule.Validate(tbxName.Text, CultureInfo.InvariantCulture).IsValid;

            if (isValidDescription && isValidName)
            {
                return true;
            }
            System.Windows.MessageBox.Show(Resource1.INVALID_DATA, Resource1.WARNING_BOX_TITLE);
            return false;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {

            if (!string.IsNullOrEmpty(tbxID.Text))
            {
                int idValue = Convert.ToInt32(tbxID.Text);
                var currentCashflowGroup = _lstCashflowGroups.FirstOrDefault(c => c.CashflowGroupId == idValue);
                // Unlike SaveData, both system funds are refused here, so the member-fees fund can
                // be edited but not deleted.
                if (currentCashflowGroup.IsSystemSanctionFond || currentCashflowGroup.IsSystemMemberFees)
                {
                    System.Windows.MessageBox.Show(Resource1.NO_DEL_SYSTEM_CONFIGURATION, Resource1.WARNING_BOX_TITLE);
                }
                else
                {
                    TontinardYesNoMessageBox yesNoMessage = new TontinardYesNoMessageBox(string.Format("Souhaitez vous vraiment supprimer le fond: {0}?", currentCashflowGroup.Name), MessageType.Confirmation, MessageButtons.YesNo);
                    // Answering No returns before the reload and reset below, so the selected
                    // record stays in the form.
                    if (yesNoMessage.ShowDialog() == false) return;

                    DeleteData(Convert.ToInt32(tbxID.Text));
                }
            }
            else
            {
                System.Windows.MessageBox.Show(Resource1.NO_RECORD_SELECTED, Resource1.WARNING_BOX_TITLE);
            }
            // Reached after a delete, a refused system fund or a missing selection, and each of
            // these reloads the grid and clears the form.
            FillCashflowGroup();
            ResetEntryFields();

        }
    }
}
