/*
 * A WPF user control that lists one customer's mandates (CalanderYear records) in a grid and lets
 * the user create, edit or delete them through a form. Selecting a grid row copies that record
 * into the form. Save and New validate the form, then either update the selected record or create
 * a new one through the repository. Whether the form is editing or creating depends only on
 * whether the ID text box holds a value. After every successful change the form is cleared and the
 * grid is reloaded from the repository.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Properties;
using TontinardApp.TontinardMessageBox;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.PubAssociation
{
	/// <summary>
	/// Interaction logic for CalanderYearUC.xaml
	/// </summary>
	public partial class CalanderYearUC : UserControl, IDisposable
	{
		private readonly static ILog _logger = LogManager.GetLogger(typeof(CalanderYearUC));
		private bool _disposed;
		private IPublicAssociationRepository _publicAssociationRepository;
		/// <summary>
		/// Fixed at construction; every repository read and every created record is scoped to this
		/// customer.
		/// </summary>
		private readonly int _CustomerId;

		/// <summary>
		/// The grid is bound to this one instance, so reloads must clear and refill it rather than
		/// assign a new collection.
		/// </summary>
		private ObservableCollection<CalanderYear> _lstCalanderYear;

		public CalanderYearUC(IPublicAssociationRepository publicAssociationRepository, int customerId)
		{
			InitializeComponent();

			if ( publicAssociationRepository is null)
			{
				throw new ArgumentNullException($"{nameof(publicAssociationRepository)} should not be null");
			}

			_publicAssociationRepository = publicAssociationRepository;
			_CustomerId = customerId;
			
			// The ItemsSource is attached before the first fill so the grid picks up the loaded
			// rows through the collection's change notifications.
			_lstCalanderYear = new ObservableCollection<CalanderYear>();
			CalanderYearGrid.ItemsSource = _lstCalanderYear;
			SetInitialData();
			DataContext = this;
		}


		private void SetInitialData()
		{
			FillCalanderYear();
		}

		private void FillCalanderYear()
		{
			_lstCalanderYear.Clear();
			var calanderYears = _publicAssociationRepository.GetCalanderYears(_CustomerId);
			foreach (var item in calanderYears)
			{
				_lstCalanderYear.Add(item);
			}
		}
		

		private void CalanderYearGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The selection becomes null when the grid is reloaded, so the null check keeps the
			// form as it is instead of clearing it.
			var currentCalanderYear = (CalanderYear)CalanderYearGrid.SelectedItem;

			if ( currentCalanderYear is not null )
			{
				// tbxID marks edit mode: a non-empty value makes SaveChanges and BtnNew_Click
				// treat the form as an existing record.
				tbxID.Text = currentCalanderYear.CalanderYearId.ToString();
				DprEndDate.SelectedDate = currentCalanderYear.EndDate;
				DprStartDate.SelectedDate = currentCalanderYear.StartDate;
				cbxIsCurrent.IsChecked = currentCalanderYear.IsCurrent;
			}
		}

		private void ResetValues()
		{
			tbxID.Text = "";
			DprStartDate.SelectedDate = null;
			DprEndDate.SelectedDate = null;
			cbxIsCurrent.IsChecked = false;
		}

		private string ValidateData()
		{
			string errorMessage = string.Empty;

			if (DprStartDate.SelectedDate == null) { errorMessage = $"Le date de début est recquise";  }
			if (DprEndDate.SelectedDate == null) { errorMessage += $"\nLe date de fin est recquise";  }
			// Lifted comparison on nullable dates is false when either date is null, so a missing
			// date yields only its "required" message. Equal dates are rejected, so a mandate
			// lasts at least one day.
			if (DprEndDate.SelectedDate <= DprStartDate.SelectedDate)
			{
				errorMessage += $"\n Le date début du mandat doit être inferieur à la date de fin du mandat.";
			}

			return errorMessage;
		}

		private void SaveChanges()
		{

			try
			{

				string errorMessage = ValidateData();
				//if there an error into the form validation
				if (!string.IsNullOrEmpty(errorMessage))
				{
					var warrningDialog = new TontinardYesNoMessageBox(errorMessage, MessageType.Warning, MessageButtons.Ok);
					warrningDialog.ShowDialog();
					return;
				}

				var startDate = DprStartDate.SelectedDate;
				var endDate = DprEndDate.SelectedDate;
				// -1 stands for "no record selected" and sends the save down the create branch.
				int id = -1;
				if (!string.IsNullOrEmpty(tbxID.Text))
				{
					id = int.Parse(tbxID.Text);
				}


				if (id > 0)
				{
					//update
					var calandarYear = _lstCalanderYear.FirstOrDefault(p => p.CalanderYearId == id);
					// A closed mandate is refused and the form is reset and reloaded, so the
					// user's edits are discarded.
					if ( calandarYear.IsClose )
					{
						MessageBox.Show("Un mandat clôturer ne saurait être modifié");
						ResetValues();
						FillCalanderYear();
						return;
					}

					calandarYear.StartDate = startDate ?? DateTime.Now;
					calandarYear.EndDate = endDate ?? new DateTime(DateTime.Now.Year, 12, 31);
					calandarYear.IsCurrent = cbxIsCurrent.IsChecked.Value;
					_publicAssociationRepository.UpdateCalanderYear(calandarYear);
				}
				else
				{
					_publicAssociationRepository.CreateCalanderYear(new CalanderYear
					{
						CustomerId = _CustomerId,
						StartDate = startDate ?? DateTime.Now,
						EndDate = endDate ?? new DateTime(DateTime.Now.Year, 12, 31),
						IsCurrent = cbxIsCurrent.IsChecked.Value
					});
				}

				// Clearing tbxID here returns the form to create mode for the next save.
				ResetValues();
				FillCalanderYear();
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resource1.REQUEST_FAIL);
				_logger.Error($"Can't perform transaction: ", ex);
			}
		}
		
		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			SaveChanges();
		}

		private void BtnNew_Click(object sender, RoutedEventArgs e)
		{
			// With a record selected, New only leaves edit mode. With an empty form, it saves the
			// entered values as a new mandate.
			if (!string.IsNullOrEmpty(tbxID.Text))
			{
				ResetValues();
				FillCalanderYear();
			}else
			{
				SaveChanges();
			}
		}

		private void BtnDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				int id = -1;
				if (!string.IsNullOrEmpty(tbxID.Text))
				{
					id = int.Parse(tbxID.Text);
				}

				if (id <= 0)
				{
					var warrningDialog = new TontinardYesNoMessageBox("Selectionez le mandat à supprimer.", MessageType.Error, MessageButtons.Ok);
					warrningDialog.ShowDialog();
					return;
				}
				_publicAssociationRepository.DeleteCalanderYear(id);
				ResetValues();
				FillCalanderYear();
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resource1.REQUEST_FAIL);
				_logger.Error($"Can't perform transaction: ", ex);
			}
		}

		~CalanderYearUC()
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
			// Repeat calls do nothing. Disposal only drops the repository reference and does not
			// dispose it.
			if (_disposed) return;

			if (_publicAssociationRepository != null) { _publicAssociationRepository = null; }

			_disposed = true;
		}
	}
}
