/*
 * A WPF user control that lists a customer's archived reports, generates new ones, opens them, and
 * deletes them. Its two constructors serve different kinds of customer. The standard one supplies
 * the cashflow and tontine repositories. The public-association one supplies the
 * public-association repository and sets the flag that the archive button uses to choose a report
 * generator. Each generator builds a report file through TtnRdlcReport and records its path as a
 * ReportArchiv row. Every change then reloads the grid from the administration repository. Grid
 * row buttons carry the archive id in their Tag, and delete and open use it to find the row.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Properties;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;
using TtnReport.Impl;

namespace TontinardApp.Views.Reports
{
	/// <summary>
	/// Logique d'interaction pour ReportArchivUC.xaml
	/// </summary>
	public partial class ReportArchivUC : UserControl, IDisposable
	{
		private readonly static ILog _logger = LogManager.GetLogger(typeof(ReportArchivUC));
		private bool _disposed;
		private IAdministrationRepository _administrationRepository;
		private ICashflowRepository _cashflowRepository;
		private ITontineRepository _tontineRepository;
		/// <summary>
		/// The grid is bound to this instance, so FillReportArchiv clears and refills it instead of
		/// replacing it.
		/// </summary>
		private ObservableCollection<ReportArchiv> _lstReportArchiv;
		private readonly int _CustomerId;
		/// <summary>
		/// Defaults to false in the standard constructor, which routes archiving to
		/// GenerateReportStandartAssoc.
		/// </summary>
		private readonly bool _IsPublicAssociation;
		private IPublicAssociationRepository _publicAssociationRepository;
		/// <summary>
		/// The public-association repository stays null here, so only GenerateReportStandartAssoc
		/// can work with an instance built this way.
		/// </summary>
		public ReportArchivUC(IAdministrationRepository administrationRepository,
			ICashflowRepository cashflowRepository, ITontineRepository tontineRepository, int customerId)
		{
			InitializeComponent();
			if (administrationRepository is null)
			{
				throw new ArgumentException($"{nameof(administrationRepository)} must not be null");
			}
			if (cashflowRepository is null)
			{
				throw new ArgumentException($"{nameof(cashflowRepository)} must not be null");
			}
			if (tontineRepository is null)
			{
				throw new ArgumentException($"{nameof(tontineRepository)} must not be null");
			}
			_administrationRepository = administrationRepository;
			_cashflowRepository = cashflowRepository;
			_tontineRepository = tontineRepository;
			_CustomerId = customerId;
			_lstReportArchiv = new ObservableCollection<ReportArchiv>();
			SetInitialData();
			DataContext = this;
		}

		//public constructor for PublicAssociation
		public ReportArchivUC(IAdministrationRepository administrationRepository,
			IPublicAssociationRepository publicAssociationRepository,
			int customerId, bool isPublicAssociation)
		{
			// Here the cashflow and tontine repositories stay null, and the flag must be true for
			// GenerateReportPubAssociation to be chosen.
			InitializeComponent();

			if (administrationRepository is null)
			{
				throw new ArgumentException($"{nameof(administrationRepository)} must not be null");
			}
			if (publicAssociationRepository is null)
			{
				throw new ArgumentException($"{nameof(publicAssociationRepository)} must not be null");
			}

			_administrationRepository = administrationRepository;
			_publicAssociationRepository = publicAssociationRepository;
			_CustomerId = customerId;
			_IsPublicAssociation = isPublicAssociation;

			_lstReportArchiv = new ObservableCollection<ReportArchiv>();
			SetInitialData();
			DataContext = this;
		}

		private void SetInitialData()
		{
			ArchiveDataGrid.ItemsSource = _lstReportArchiv;

			FillReportArchiv();
		}

		private void FillReportArchiv()
		{
			try
			{
				// Errors are only logged, so a failed load leaves the grid empty or partly filled
				// with no message to the user.
				_lstReportArchiv.Clear();
				var lstRapport = _administrationRepository.GetReportArchiv(_CustomerId);
				foreach (var item in lstRapport)
				{
					_lstReportArchiv.Add(item);
				}
			}
			catch (Exception ex)
			{
				_logger.Error($"Error {nameof(FillReportArchiv)}: ", ex);
			}
		}

		private void BtnDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The button's Tag holds the row's ReportArchivId, so the Tag must be set for each
				// row.
				int ReportArchivId = int.Parse((sender as Button).Tag.ToString());

				ReportArchiv archiv = _lstReportArchiv.FirstOrDefault(archiv => archiv.ReportArchivId == ReportArchivId);

				var confirm = new TontinardYesNoMessageBox($"Souhaitez vous vraiment supprimer l'archive du {archiv.ReportDate.ToString("dd/MM/yyyy HH:mm")}?", MessageType.Confirmation, MessageButtons.YesNo);
				// ShowDialog returns a nullable bool, and only an explicit false cancels the
				// deletion.
				if (confirm.ShowDialog() == false)
				{
					return;
				}

				//delete pdf file
				if (File.Exists(archiv.ReportFilePath))
				{
					File.Delete(archiv.ReportFilePath);
				}

				//delete reference in db
				_administrationRepository.DeleteReportArchiv(ReportArchivId);

				//update the grid list
				FillReportArchiv();
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resource1.REQUEST_FAIL);
				_logger.Error($"Can't perform transaction: ", ex);
			}
		}

		/// <summary>
		/// Generate include all the transaction since the creation of the group.
		/// Otherwise to get current financial year it may be necessary to filter report date to mach the user current financial year
		/// </summary>
		private void GenerateReportStandartAssoc()
		{
			using (TtnRdlcReport ttnRdlcReport = new TtnRdlcReport(_administrationRepository,
				_cashflowRepository, _tontineRepository, _CustomerId, MyProperties.Instance.Currency, TontinardUtils.APPLICATION_REPORT_ROOT_DIR))
			{
				// CreateCustomerReport writes the report under the application report root and
				// returns its path, which is what the archive row stores.
				string reportPath = ttnRdlcReport.CreateCustomerReport();

				//save in db
				_administrationRepository.CreateReport(new ReportArchiv
				{
					CustomerId = _CustomerId,
					Description = $"Rapport actuel du groupe",
					ReportDate = DateTime.Now,
					ReportFilePath = reportPath
				});
				// The reload shows the new row and raises the count checked against MAX_RAPPORT.
				FillReportArchiv();
			}
		}

		/// <summary>
		/// Create report for Public Association
		/// </summary>
		private void GenerateReportPubAssociation()
		{
			// Uses the public-association overload of TtnRdlcReport, which takes the
			// public-association repository instead of the cashflow and tontine ones.
			using (TtnRdlcReport ttnRdlcReport = new TtnRdlcReport(_administrationRepository,
				_publicAssociationRepository , _CustomerId, MyProperties.Instance.Currency, TontinardUtils.APPLICATION_REPORT_ROOT_DIR))
			{
				string reportPath = ttnRdlcReport.CreateCustomerReport();

				//save in db
				_administrationRepository.CreateReport(new ReportArchiv
				{
					CustomerId = _CustomerId,
					Description = $"Rapport de l'association  au {DateTime.Now.ToString("dd/MM/yyyy")}",
					ReportDate = DateTime.Now,
					ReportFilePath = reportPath
				});
				FillReportArchiv();
			}
		}

		~ReportArchivUC()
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
			// Repeat calls do nothing. Disposal only drops the repository references and does not
			// dispose them.
			if (_disposed) return;

			if (_administrationRepository != null) { _administrationRepository = null; }
			if (_cashflowRepository != null) { _cashflowRepository = null; }
			if (_tontineRepository != null) { _tontineRepository = null; }
			if (_publicAssociationRepository != null) { _publicAssociationRepository = null; }

			_disposed = true;
		}

		private void BtnArhcivCurrentReport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The limit counts the rows currently in the grid. With 12 archives shown, 12 >=
				// 12 blocks a new report until one is deleted.
				int MAX_RAPPORT = 12;
				if (_lstReportArchiv.Count() >= MAX_RAPPORT)
				{
					MessageBox.Show("Votre limite de rapport à archiver est dépassée. Supprimez certains fichiers et essayez à nouveau.");
					return;
				}

				// The flag set by the constructor picks which generator, and so which
				// repositories, build the report.
				if (!_IsPublicAssociation)
				{
					GenerateReportStandartAssoc();
				} else
				{
					GenerateReportPubAssociation();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Une erreur est survenue lors de votre requête: " + (ex.Message ?? ""));
				_logger.Error("Error when try to generate repport: ", ex);
			}
		}

		private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				using (System.Diagnostics.Process myProcess = new System.Diagnostics.Process())
				{
					int ReportArchivId = int.Parse((sender as Button).Tag.ToString());

					ReportArchiv archiv = _lstReportArchiv.FirstOrDefault(archiv => archiv.ReportArchivId == ReportArchivId);

					// Explorer opens the file with its associated program. The catch message
					// assumes a PDF viewer is installed.
					myProcess.StartInfo.FileName = "explorer";
					//Source: https://www.codeproject.com/Articles/461489/Using-the-Process-Class-to-Launch-External-Program
					//there are two double quotes (before and after) around the file name to handle if the path is an path with the space in the file name
					myProcess.StartInfo.Arguments = "\"" + archiv.ReportFilePath + "\"";
					myProcess.Start();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Le fichier n'a pas pu être ouvert. Assurez vous que vous avez un programme pour ouvrir les fichiers PDF");
				_logger.Error("Open pdf Error: ", ex);
			}
		}
	}
}
