/*
 * Administration panel for one customer's transaction types: a grid lists them, a form edits the
 * selected one, and a combo box offers transfer types. The constructor binds both
 * ObservableCollections once, so FillTransactionTyp refreshes the UI by clearing and refilling
 * them rather than replacing them. tbxID drives the mode: empty means BtnSave adds a row, filled
 * means it updates that row, and ResetEntryFields clears it. Rows flagged IsSystem cannot be
 * edited or deleted from this panel.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.ModelViews;
using TontinardApp.Properties;
using TontinardDtos;

using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.AdministrationViews
{
    public partial class TransactionTypUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TransactionTypUC));
        private IAdministrationRepository _administrationRepository;
        private ObservableCollection<TransactionTypViewModel> _lstTransactionTyps;
        private ObservableCollection<TransferType> _lstTransferType;
        /// <summary>
        /// Fixed at construction; every query and every new row use this customer and public flag.
        /// </summary>
        private readonly int _CustomerId;
        private readonly bool _IsPublicAssociation;


        public TransactionTypUC( IAdministrationRepository administrationRepository,int inCustomerId, bool isPublicAssociation)
        {
            InitializeComponent();
            this._administrationRepository = administrationRepository;
            this._lstTransactionTyps = new ObservableCollection<TransactionTypViewModel>();
            this._lstTransferType = new ObservableCollection<TransferType>();
            this._CustomerId = inCustomerId;
            this._IsPublicAssociation = isPublicAssociation;
            // Bound once here; later code must mutate these collections, never reassign the
            // fields, or the controls stop updating.
            this.transactionTypGrid.ItemsSource = this._lstTransactionTyps;
            this.CbxTransferType.ItemsSource = this._lstTransferType;

            // Loads data immediately, so the repository must be usable when the control is built.
            this.FillTransactionTyp();
        }

        /// <summary>
        /// Rebuilds both lists from the repository; on failure the error is shown and logged, and
        /// the lists may stay partly filled.
        /// </summary>
        private void FillTransactionTyp()
        {
            try
            {
                this._lstTransactionTyps.Clear();
                IEnumerable<TransactionTyp> datas = this._administrationRepository.GetTransactionTypByCustomer(this._CustomerId,false,this._IsPublicAssociation);
                foreach (TransactionTyp transactionTyp in datas)
                {
                    // Copies each field into a view model; SaveData later edits this copy and
                    // sends it to UpdateTransactionTyp.
                    this._lstTransactionTyps.Add(new TransactionTypViewModel
                    {
                        TransferTypeId = transactionTyp.TransferTypeId,
                        CustomerId = transactionTyp.CustomerId,
                        Description = transactionTyp.Description,
                        IsActiv = transactionTyp.IsActiv,
                        IsSystem = transactionTyp.IsSystem,
                        Name = transactionTyp.Name,
                        TransactionTypId = transactionTyp.TransactionTypId,
                    });
                }

                this._lstTransferType.Clear();
                foreach (TransferType transferType in this._administrationRepository.GetTransferType())
                {
                    // New instances are made on every refill, so selection must match on
                    // TransferTypeId rather than by reference, as setSelectedData does.
                    this._lstTransferType.Add( new TransferType
                    {
                        Description = transferType.Description,
                        TransferTypeId = transferType.TransferTypeId,
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur de requête des données: " + ex.Message);
                _logger.Error("Error when fill TransactionTyps grid", ex);
            }
        }
        /// <summary>
        /// Copies the row into the form; a null row leaves the fields as they are. An unknown
        /// TransferTypeId leaves the combo box with no selection.
        /// </summary>
        public void setSelectedData(TransactionTypViewModel data)
        {
            try
            {
                if (data != null)
                {
                    this.tbxID.Text = data.TransactionTypId.ToString();
                    this.tbxName.Text = data.Name;
                    this.tbxDescription.Text = data.Description;
                    this.CbxTransferType.SelectedItem = this._lstTransferType.FirstOrDefault(entry => entry.TransferTypeId == data.TransferTypeId);
                    this.cbxIsAtiv.IsChecked = data.IsActiv;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

        }

        /// <summary>
        /// Clearing or refilling the grid can raise this with no selection, which is ignored.
        /// </summary>
        private void transactionTypGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.transactionTypGrid.SelectedItem != null)
            {
                TransactionTypViewModel selectedTransactionTyp = (TransactionTypViewModel)this.transactionTypGrid.SelectedItem;
                setSelectedData(selectedTransactionTyp);
            }
        }
        /// <summary>
        /// Emptying tbxID returns BtnSave to add mode; SelectedIndex -1 clears the combo box.
        /// </summary>
        void ResetEntryFields()
        {
            this.tbxID.Text = "";
            this.tbxDescription.Text = "";
            this.tbxName.Text = "";

            this.CbxTransferType.SelectedIndex = -1;

            this.cbxIsAtiv.IsChecked = false;
        }
        /// <summary>
        /// Updates the row whose id is in tbxID, found in the loaded list. System rows are refused
        /// with a warning. Non-numeric ids or an id not in the list throw and end in the catch; the
        /// fields are reset either way.
        /// </summary>
        void SaveData()
        {
            try
            {
                
                int id = Convert.ToInt32(this.tbxID.Text);

                TransactionTypViewModel data = this._lstTransactionTyps.FirstOrDefault(c => c.TransactionTypId == id);
                if (data.IsSystem == true)
                {
                    MessageBox.Show(Resource1.NO_DEL_SYSTEM_CONFIGURATION, Resource1.WARNING_BOX_TITLE);
                }
                else
                {
                    // Edits the grid's view model in place before sending it to the repository.
                    data.Description = this.tbxDescription.Text;
                    data.Name = this.tbxName.Text;
                    data.IsActiv = this.cbxIsAtiv.IsChecked == true;
                    // IsValidData has already ensured a selection when this is reached from
                    // BtnSave_Click.
                    data.TransferTypeId = ( ( TransferType)this.CbxTransferType.SelectedItem ).TransferTypeId;

                    this._administrationRepository.UpdateTransactionTyp(data);
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show("Erreur d'actualisation des données: " + ex?.Message ?? "");
                _logger.Error("Erreur d'actualisation des données: ", ex);
            }

            ResetEntryFields();
        }
        /// <summary>
        /// Name and description must each pass RequiredFiedValidationRule and a transfer type must
        /// be chosen; otherwise a warning is shown and false is returned.
        /// </summary>
        private bool IsValidData()
        {
            TontinardApp.TontinardFiedValidationRule.RequiredFiedValidationRule fieldValidation = new TontinardApp.TontinardFiedValidationRule.RequiredFiedValidationRule();
            if (fieldValidation.Validate(tbxDescription.Text, System.Globalization.CultureInfo.InvariantCulture).IsValid == false
                || fieldValidation.Validate(tbxName.Text, System.Globalization.CultureInfo.InvariantCulture).IsValid == false
                || CbxTransferType.SelectedItem == null
                )
            {
                MessageBox.Show(Resource1.INVALID_DATA, Resource1.WARNING_BOX_TITLE);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Does not validate itself; BtnSave_Click runs IsValidData first. New rows are always
        /// active and never system, whatever cbxIsAtiv shows, and belong to the constructor's
        /// customer.
        /// </summary>
        public void AddData()
        {
            try
            {
                TransactionTyp transactionTyp = new TransactionTyp
                {
                    Description = this.tbxDescription.Text,
                    Name = this.tbxName.Text,
                    IsActiv = true,
                    CustomerId = this._CustomerId,
                    IsSystem = false,
                    TransferTypeId = ( (TransferType) this.CbxTransferType.SelectedItem ).TransferTypeId
                };

                this._administrationRepository.CreateTransactionTyp(transactionTyp);
                // Reloads so the new row appears in the grid.
                this.FillTransactionTyp();
                ResetEntryFields();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur d'insertion: " + ex?.Message ?? "");
                _logger.Error("Erreur d'insertion", ex);
            }
        }
        /// <summary>
        /// After an add or an update the list is reloaded again so the grid reflects the
        /// repository; after AddData this is a second reload.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValidData())
                return;

            if (string.IsNullOrEmpty(this.tbxID.Text))
                AddData();
            else
                SaveData();
            FillTransactionTyp();
        }

        /// <summary>
        /// Asks for confirmation naming the row, then deletes by id and reloads. Only a false
        /// dialog result cancels; true or null proceeds. This method does not check IsSystem;
        /// BtnDelete_Click does that first.
        /// </summary>
        public void DeleteData(int id)
        {
            try
            {
                TransactionTypViewModel data = this._lstTransactionTyps.FirstOrDefault(t => t.TransactionTypId == id);

                TontinardMessageBox.TontinardYesNoMessageBox tontinardMessageBox = new TontinardMessageBox.TontinardYesNoMessageBox($"Souhaitez vous vraiment supprimer le l'objet: {data.Name}?", TontinardMessageBox.MessageType.Confirmation, TontinardMessageBox.MessageButtons.YesNo);
                // Cancelling returns before the reset below; BtnDelete_Click still clears the
                // fields afterwards.
                if (tontinardMessageBox.ShowDialog() == false)
                    return;

                this._administrationRepository.DeleteTransactionTyp(id);
                this.FillTransactionTyp();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur de suppression: " + ex?.Message ?? "");
                _logger.Error("Erreur de suppresion: ", ex);
            }
            ResetEntryFields();
        }

        /// <summary>
        /// Deletes the row in tbxID unless it is a system row; with no id a warning is shown. The
        /// fields are cleared in every case.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.tbxID.Text))
            {
                int id = Convert.ToInt32(this.tbxID.Text);

                TransactionTypViewModel data = this._lstTransactionTyps.FirstOrDefault(c => c.TransactionTypId == id);
                if (data.IsSystem == true)
                {
                    MessageBox.Show(Resource1.NO_DEL_SYSTEM_CONFIGURATION, Resource1.WARNING_BOX_TITLE);
                }
                else
                {
                    DeleteData(Convert.ToInt32(this.tbxID.Text));
                }
            }
            else
            {
                MessageBox.Show(Resource1.NO_RECORD_SELECTED, Resource1.WARNING_BOX_TITLE);
            }
            ResetEntryFields();
        }
    }
}
