/*
 * A WPF user control that lists one customer's calendar years and, when a year is selected, loads
 * that year's membership fee cashflows into a second grid and shows their total with the
 * configured currency. The constructor loads the years and binds both grids before setting
 * DataContext. Selecting a year refills the shared fee collection in place. The text filter acts
 * on that collection's default view. The Excel export reads the collection directly, so it writes
 * every fee loaded for the selected year whatever filter is active.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using log4net;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.PubAssociation
{
    public partial class MembershipFeesByCalanderYearUC : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Dispose(bool), so repeated calls skip the release step.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Not readonly because Dispose(bool) clears it.
        /// </summary>
        private IPublicAssociationRepository _publicAssociationRepository;

        private readonly int _CustomerId;

        /// <summary>
        /// Both collections are created once and bound as ItemsSource, then refilled in place with
        /// Clear and Add rather than replaced, so the grids keep the same source and see each
        /// change through collection notifications.
        /// </summary>
        private ObservableCollection<CalanderYear> _lstCalanderYear;
        private ObservableCollection<CashflowPublicAssociation> _lstMembershipFeesCalenderYear;

        /// <summary>
        /// InitializeComponent runs first so the named grids exist before SetInitialData assigns
        /// their ItemsSource. A null repository raises ArgumentException, and customerId is not
        /// checked.
        /// </summary>
        public MembershipFeesByCalanderYearUC(IPublicAssociationRepository publicAssociationRepository, int customerId)
        {
            InitializeComponent();
            if (publicAssociationRepository == null)
            {
                throw new ArgumentException("publicAssociationRepository must not be null");
            }

            _publicAssociationRepository = publicAssociationRepository;
            _CustomerId = customerId;
            _lstCalanderYear = new ObservableCollection<CalanderYear>();
            _lstMembershipFeesCalenderYear = new ObservableCollection<CashflowPublicAssociation>();


            SetInitialData();
            DataContext = this;
        }



        private static readonly ILog _logger = LogManager.GetLogger(typeof(MembershipFeesByCalanderYearUC));

        /// <summary>
        /// A repository exception is logged and not rethrown. Because the ItemsSource assignments
        /// come after FillCalanderYear, a failure there leaves both grids without a source.
        /// </summary>
        private void SetInitialData()
        {
            try
            {
                FillCalanderYear();
                CalanderYearGrid.ItemsSource = _lstCalanderYear;
                MembershipFeeGrid.ItemsSource = _lstMembershipFeesCalenderYear;
            }
            catch (Exception exx)
            {
                _logger.Error("Init data error: ", exx);
            }
        }

        /// <summary>
        /// Not wrapped in try/catch, so a repository exception propagates into the selection
        /// handler. Sum is formatted with the current culture, so with fees 10.5 and 20 and
        /// currency X the label reads "30.5 X" (or "30,5 X"), and an empty year gives "0 X".
        /// </summary>
        private void FillMembershipFees(int CalanderYearId)
        {
            _lstMembershipFeesCalenderYear.Clear();
            foreach (var memfee in _publicAssociationRepository.GetMembershipFeesCalenderYear(CalanderYearId))
            {
                _lstMembershipFeesCalenderYear.Add(memfee);
            }
            decimal Sum = _lstMembershipFeesCalenderYear.Sum(f => f.Amount);
            TotalFeesForCalanderYear = string.Format("{0} {1}", Sum, TontinardApp.Utils.MyProperties.Instance.Currency);
        }

        /// <summary>
        /// The default view of the bound collection stays the same across refills, so the predicate
        /// keeps applying after another year is selected. Matching is a case-insensitive substring
        /// test on AmountDisplay, UserId or UserFullName, so "12" matches user id 112. An empty
        /// string removes the filter. Errors are shown in a message box and logged.
        /// </summary>
        private void PerformUsersFilterByText(string filterText)
        {
            try
            {
                var filter = CollectionViewSource.GetDefaultView(this.MembershipFeeGrid.ItemsSource);
                if (filterText == "")
                {
                    filter.Filter = null;
                }
                else
                {
                    filter.Filter = o =>
                    {
                        CashflowPublicAssociation item = o as CashflowPublicAssociation;
                        return (item.AmountDisplay.ToLower().Contains(filterText.ToLower())
                            || item.UserId.ToString().ToLower().Contains(filterText.ToLower())
                            || item.UserFullName.ToString().ToLower().Contains(filterText.ToLower()));
                    };
                }


            }
            catch (Exception exx)
            {
                MessageBox.Show(exx.Message);
                _logger.Error("Fail to filter data", exx);
            }
        }
        private string _filterText = "";
        /// <summary>
        /// Reacts only to an actual change: it notifies the binding first, then reapplies the
        /// filter with the new text.
        /// </summary>
        public string FilterText
        {
            get
            {
                return this._filterText;
            }
            set
            {
                if (this._filterText != value)
                {
                    this._filterText = value;
                    this.OnPropertyChanged("FilterText");
                    this.PerformUsersFilterByText(this._filterText);
                }
            }
        }

        /// <summary>
        /// Also empties the fee list, so no fees show until a year is selected.
        /// </summary>
        private void FillCalanderYear()
        {
            _lstCalanderYear.Clear();
            foreach (var calanderYear in _publicAssociationRepository.GetCalanderYears(_CustomerId))
            {
                _lstCalanderYear.Add(calanderYear);
            }
            _lstMembershipFeesCalenderYear.Clear();
        }

        private string _SelectedCalanderYearLabel = "";

        public string SelectedCalanderYearLabel
        {
            get
            {
                return this._SelectedCalanderYearLabel;
            }
            set
            {
                if (this._SelectedCalanderYearLabel != value)
                {
                    this._SelectedCalanderYearLabel = value;
                    this.OnPropertyChanged("SelectedCalanderYearLabel");
                }
            }
        }

        private string _TotalFeesForCalanderYear = "";

        /// <summary>
        /// Stays "" until the first year is selected, then is rewritten by FillMembershipFees.
        /// </summary>
        public string TotalFeesForCalanderYear
        {
            get
            {
                return this._TotalFeesForCalanderYear;
            }
            set
            {
                if (this._TotalFeesForCalanderYear != value)
                {
                    this._TotalFeesForCalanderYear = value;
                    this.OnPropertyChanged("TotalFeesForCalanderYear");
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Callers pass property names as string literals, so renaming a property means updating
        /// its string here too.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        ~MembershipFeesByCalanderYearUC()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the repository reference; no resource is closed here. After this call, a
        /// selection change would throw on the null repository.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource.
            if (!_disposed)
            {
                // The disposing flag is not consulted, so Dispose() and the finalizer clear the
                // same reference.
                if (_publicAssociationRepository != null)
                    _publicAssociationRepository = null;
            }
            _disposed = true;
        }

        /// <summary>
        /// SelectedItem is null when the selection is cleared; the label and the fee list then keep
        /// their previous contents.
        /// </summary>
        private void CalanderYearGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalanderYear? SelectedCalanderYear = (CalanderYear?)CalanderYearGrid.SelectedItem;

            if (SelectedCalanderYear != null)
            {
                SelectedCalanderYearLabel = string.Format("{0}", SelectedCalanderYear.CalanderYearDisplay);
                FillMembershipFees(SelectedCalanderYear.CalanderYearId);
            }
        }

        /// <summary>
        /// Layout: title in A1, headers in row 2, fee i in row i+3, one blank row, then Total in
        /// row Count+4. With 3 fees, rows 3–5 hold fees, row 6 is blank and row 7 holds the total.
        /// The amount column and the total hold formatted strings, not numbers. Exceptions are only
        /// logged, so the user gets no message.
        /// </summary>
        private void ExportToExcel(CalanderYear calanderYear)
        {
            try
            {
                using (ClosedXML.Excel.XLWorkbook workbook = new ClosedXML.Excel.XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(String.Format(@"Fais de membre"));

                    worksheet.Cell("A1").Value = String.Format("Fais de membre pour le mandat du {0} ", calanderYear.CalanderYearDisplay);

                    worksheet.Cell("A2").Value = "Id";
                    worksheet.Cell("B2").Value = "Nom du Membre concerné";
                    worksheet.Cell("C2").Value = "Montant";


                    for (int i = 0; i < _lstMembershipFeesCalenderYear.Count; i++)
                    {
                        var membership = _lstMembershipFeesCalenderYear[i];
                        worksheet.Cell("A" + (i + 3).ToString()).Value = membership.UserId;
                        worksheet.Cell("B" + (i + 3).ToString()).Value = membership.UserFullName;
                        worksheet.Cell("C" + (i + 3).ToString()).Value = membership.AmountDisplay;
                    }

                    decimal Sum = _lstMembershipFeesCalenderYear.Sum(f => f.Amount);
                    worksheet.Cell("B" + (_lstMembershipFeesCalenderYear.Count + 4).ToString()).Value = "Total";
                    worksheet.Cell("C" + (_lstMembershipFeesCalenderYear.Count + 4).ToString()).Value = string.Format("{0} {1}", Sum, TontinardApp.Utils.MyProperties.Instance.Currency);

                    // The default file name is built from the year's display text.
                    string Filename = string.Format(@"Frais_de_membre_{0}.xlsx", calanderYear.CalanderYearDisplay);

                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();

                    saveFileDialog.Filter = "Excel files|*.xlsx";
                    saveFileDialog.FileName = Filename;

                    // The workbook is saved only if the user confirms the dialog; on cancel it is
                    // discarded when the using block ends.
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        workbook.SaveAs(saveFileDialog.FileName);
                        workbook.Dispose();
                    }
                }
            }
            catch (Exception exx)
            {
                _logger.Error(exx);
            }
        }

        /// <summary>
        /// Does nothing when no year is selected.
        /// </summary>
        private void BtnExcelExport_Click(object sender, RoutedEventArgs e)
        {
            CalanderYear? SelectedCalanderYear = (CalanderYear?)CalanderYearGrid.SelectedItem;

            if (SelectedCalanderYear != null)
            {
                ExportToExcel(SelectedCalanderYear);
            }
        }
    }
}
