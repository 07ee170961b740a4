/*
 * A WPF user control that lists the participants of one tontine and lets the user add, edit or
 * delete them. The constructor loads the customer's users into a combo box and the tontine's
 * participants into a grid, each through an observable collection that is bound once and then
 * refilled in place. Selecting a grid row copies its id, amount and user into the edit fields, and
 * the id box then decides whether a save updates that participant or creates a new one. Each
 * successful save or delete reloads the participant list and raises ExecuteCallerMethod so the
 * hosting control can refresh. Saves and deletes are refused once the tontine has any transaction.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Properties;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.TontineViews
{
    /// <summary>
    /// Logique d'interaction pour ManageTontineParticipantsUC.xaml
    /// </summary>
    public partial class ManageTontineParticipantsUC : UserControl, IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so that later calls return at once.
        /// </summary>
        bool _disposed;
        private IAdministrationRepository _administrationRepository;
        private ITontineRepository _tontineRepository;
        /// <summary>
        /// The tontine id scopes the participant query and each new participant; the customer id
        /// scopes the list of selectable users.
        /// </summary>
        private readonly int _TontineId, _CustomerId;
        /// <summary>
        /// Item sources for the combo box and the grid; the same instances are kept and refilled,
        /// so the bound controls follow the changes without being reassigned.
        /// </summary>
        private ObservableCollection<CustomerUser> _lstCustomerUser;
        private ObservableCollection<TontineParticipant> _lstTontineParticipant;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ManageTontineParticipantsUC));

        /// <summary>
        /// Raised after every successful save or delete so the host can reload figures that depend
        /// on the participants.
        /// </summary>
        public event EventHandler ExecuteCallerMethod;
        protected virtual void OnExecuteCallerMethod()
        {
            ExecuteCallerMethod?.Invoke(this, EventArgs.Empty);
        }

        public ManageTontineParticipantsUC(IAdministrationRepository administrationRepository,
                                            ITontineRepository tontineRepository, int customerId, int tontineId)
        {
            InitializeComponent();

            if (administrationRepository == null)
            {
                throw new ArgumentNullException("administrationRepository should not be null");
            }
            if (tontineRepository == null)
            {
                throw new ArgumentNullException("tontineRepository should not be null");
            }
            _administrationRepository = administrationRepository;
            _tontineRepository = tontineRepository;
            _TontineId = tontineId;
            _CustomerId = customerId;
            _lstTontineParticipant = new ObservableCollection<TontineParticipant>();
            _lstCustomerUser = new ObservableCollection<CustomerUser>();

            // Loads users and participants; no try block wraps this call, so a repository
            // exception here escapes the constructor.
            SetInitialData();

            // The control is its own data context, so bindings in its markup resolve against its
            // members.
            DataContext = this;
        }

        private void SetInitialData()
        {
            _lstCustomerUser.Clear();
            foreach (CustomerUser item in _administrationRepository.GetUsersByCustomer(_CustomerId))
            {
                _lstCustomerUser.Add(item);
            }
            CbxUsers.ItemsSource = _lstCustomerUser;
            tontinePArticipantsGrid.ItemsSource = _lstTontineParticipant;
            FillTontineParticipantView();
        }

        private void FillTontineParticipantView()
        {
            _lstTontineParticipant.Clear();
            foreach (TontineParticipant item in _tontineRepository.GetTontineParticipants(_TontineId))
            {
                _lstTontineParticipant.Add(item);
            }
        }

        /// <summary>
        /// Only a non-null selection fills the fields; when the grid is refilled and the selection
        /// drops to null, the fields keep their current text.
        /// </summary>
        private void tontinePArticipantsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TontineParticipant lSelectedTontineParticipant = tontinePArticipantsGrid.SelectedItem as TontineParticipant;
            if (lSelectedTontineParticipant != null)
            {
                tbxID.Text = lSelectedTontineParticipant.TontineParticipantId.ToString();
                tbxParticipantAmount.Text = lSelectedTontineParticipant.Amount.ToString();
                // Selects by value; the create path reads SelectedValue back as the user id, so
                // the two stay consistent.
                CbxUsers.SelectedValue = lSelectedTontineParticipant.UserId;
            }
        }

        /// <summary>
        /// An empty id box puts the form back in create mode, because saving treats an empty id as
        /// a new participant.
        /// </summary>
        private void ResetValues()
        {
            tbxID.Text = "";
            tbxParticipantAmount.Text = "";
            CbxUsers.SelectedIndex = -1;
        }

        /// <summary>
        /// Returns an empty string when valid, otherwise one or both messages; with both fields
        /// missing, the amount message comes first, then a newline and the member message. The
        /// amount is only checked for being non-empty, and it is parsed later.
        /// </summary>
        private string ValidateData()
        {
            string lReturn = "";
            if (String.IsNullOrEmpty(tbxParticipantAmount.Text))
            {
                lReturn = "Le montant à cotiser est recquis";
            }
            if (CbxUsers.SelectedItem == null)
            {
                lReturn += "\n Le membre concerné est recquis";
            }
            return lReturn;
        }

        private void SaveChanges()
        {
            try
            {
                // Checked before validation, so the frozen-tontine warning is shown even when the
                // form is incomplete.
                if (_tontineRepository.ExistsTontineTransaction(_TontineId))
                {
                    new TontinardYesNoMessageBox("Cette tontine contient deja des transactions. Elle ne peux plus être modifier.", MessageType.Warning, MessageButtons.Ok)
                    .ShowDialog();
                    return;
                }
                string lErrorMessage = ValidateData();
                if (!String.IsNullOrEmpty(lErrorMessage))
                {
                    new TontinardYesNoMessageBox(lErrorMessage, MessageType.Warning, MessageButtons.Ok)
                    .ShowDialog();
                    return;
                }
                CustomerUser lNewSelectedUser = (CustomerUser)CbxUsers.SelectedItem;
                // -1 marks a new participant, and any id above zero read from the box means an
                // edit.
                int lParticipantId = -1;
                if (!String.IsNullOrEmpty(tbxID.Text))
                {
                    lParticipantId = Int32.Parse(tbxID.Text);
                }
                // A user can be in a tontine only once. Someone who is already a member can
                // only have their amount changed, by editing their own participation.
                if (_lstTontineParticipant.Any(member => member.UserId == lNewSelectedUser.UserId && member.TontineParticipantId != lParticipantId))
                {
                    // For example, editing participant 5 and choosing user 3 fails when
                    // participant 7 already holds user 3, but passes when only participant 5 does.
                    // The form is then cleared, so the edit in progress is dropped.
                    new TontinardYesNoMessageBox(String.Format("{0} est deja membre de la tontine. Vous pouvez juste modifier le montant de sa cotisation",
                                                                lNewSelectedUser.UserFullName), MessageType.Warning, MessageButtons.Ok)
                    .ShowDialog();
                    ResetValues();
                    return;
                }
                if (lParticipantId > 0)
                {
                    // The row is taken from the local list, changed in place and sent to the
                    // repository; the list is reloaded from the repository afterwards anyway.
                    TontineParticipant lModParticipant = _lstTontineParticipant.FirstOrDefault(p => p.TontineParticipantId == lParticipantId);
                    lModParticipant.UserId = lNewSelectedUser.UserId;
                    // A non-numeric amount throws here or on the create path and ends in the catch
                    // block, which shows REQUEST_FAIL and logs the error.
                    lModParticipant.Amount = Decimal.Parse(tbxParticipantAmount.Text);
                    _tontineRepository.UpdateTontineParticipant(lModParticipant);
                }
                else
                {
                    TontineParticipant lTontineParticipant = new TontineParticipant()
                    {
                        Amount = Decimal.Parse(tbxParticipantAmount.Text),
                        UserId = (int)CbxUsers.SelectedValue,
                        TontineId = _TontineId,
                    };
                    _tontineRepository.CreateTontineParticipant(lTontineParticipant);
                }
                // The form is cleared, then the list is reloaded so that rows created by the
                // repository appear, and only then is the host notified.
                ResetValues();
                FillTontineParticipantView();
                OnExecuteCallerMethod();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges();
        }

        /// <summary>
        /// When a participant is loaded, the first press only clears the form into create mode; a
        /// press with an empty id saves the form as a new participant.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(tbxID.Text))
            {
                ResetValues();
                return;
            }
            SaveChanges();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_tontineRepository.ExistsTontineTransaction(_TontineId))
                {
                    new TontinardYesNoMessageBox("Cette tontine contient deja des transactions. Elle ne peux plus être modifier.", MessageType.Warning, MessageButtons.Ok)
                    .ShowDialog();
                    return;
                }
                int lParticipantId = -1;
                if (!String.IsNullOrEmpty(tbxID.Text))
                {
                    lParticipantId = Int32.Parse(tbxID.Text);
                }
                // With no row selected the id box is empty and the id stays -1, so deleting
                // requires a selected participant.
                if (lParticipantId <= 0)
                {
                    new TontinardYesNoMessageBox("Selectionez le participant à supprimer.", MessageType.Error, MessageButtons.Ok)
                    .ShowDialog();
                    return;
                }
                // Only the participant id is passed; the tontine id is not part of the delete
                // call.
                _tontineRepository.DeleteTontineParticipant(lParticipantId);
                ResetValues();
                FillTontineParticipantView();
                OnExecuteCallerMethod();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Only drops the repository references, whether or not disposing is true; the collections
        /// and the event subscribers are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (_administrationRepository != null)
            {
                _administrationRepository = null;
            }
            if (_tontineRepository != null)
            {
                _tontineRepository = null;
            }

            _disposed = true;
        }

        ~ManageTontineParticipantsUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
