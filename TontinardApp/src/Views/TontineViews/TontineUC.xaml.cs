/*
 * Lists the customer's tontines in a grid bound once to an ObservableCollection, which
 * FillTontines reloads from the repository. New tontines are made in the CreateNewTontineView
 * dialog, and the list is reloaded only when that dialog reports success. Opening a tontine, by
 * button or double-click, replaces this page with TontineDetailsUC in the hosting MainWindow and
 * hands it the same repositories and customer.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.TontineViews
{
    /// <summary>
    /// Logique d'interaction pour TontineUC.xaml
    /// </summary>
    public partial class TontineUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TontineUC));

        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private ITontineRepository _tontineRepository;
        private readonly int _CustomerId;
        /// <summary>
        /// Bound once as the grid's ItemsSource; FillTontines refills it in place.
        /// </summary>
        private ObservableCollection<Tontine> _lstTontine;

        public TontineUC(IAdministrationRepository administrationRepository, ICashflowRepository cashflowRepository,
                         ITontineRepository tontineRepository, int customerId)
        {
            InitializeComponent();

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
            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _tontineRepository = tontineRepository;
            _CustomerId = customerId;
            _lstTontine = new ObservableCollection<Tontine>();
            tontinesGrid.ItemsSource = _lstTontine;
            FillTontines();
        }

        private void FillTontines()
        {
            try
            {
                // A failure is only logged, so the grid may stay empty or partly filled with no
                // message to the user.
                _lstTontine.Clear();
                foreach (Tontine tontine in _tontineRepository.GetTontines(_CustomerId))
                {
                    _lstTontine.Add(tontine);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error when fill tontines grid", ex);
            }
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // The using block disposes the dialog after it closes, and a cancelled dialog leaves
            // the grid as it is.
            using (CreateNewTontineView lCreateNewTontineView = new CreateNewTontineView(_administrationRepository, _tontineRepository, _CustomerId, false, 0))
            {
                if (lCreateNewTontineView.ShowDialog() == true)
                {
                    FillTontines();
                }
            }
        }

        /// <summary>
        /// The details page replaces this one; it comes back here after the tontine is deleted or
        /// closed.
        /// </summary>
        private void OpenSelectedTontine()
        {
            Tontine lTontine = tontinesGrid.SelectedItem as Tontine;
            if (lTontine == null)
            {
                // The as-cast gives null when no row is selected, which shows this warning instead
                // of opening a page.
                MessageBox.Show(Properties.Resource1.NO_RECORD_SELECTED, Properties.Resource1.WARNING_BOX_TITLE);
                return;
            }
            ((MainWindow)Window.GetWindow(this)).ChangePage(new TontineDetailsUC(_administrationRepository,
                                                                                _cashflowRepository,
                                                                                _tontineRepository,
                                                                                _CustomerId,
                                                                                lTontine));
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Shares OpenSelectedTontine with the double-click handler, so both paths open the
            // same page.
            OpenSelectedTontine();
        }

        private void tontinesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selected row, for example on empty grid space, does nothing
            // instead of showing the warning.
            if (tontinesGrid.SelectedItem != null)
            {
                OpenSelectedTontine();
            }
        }
    }
}
