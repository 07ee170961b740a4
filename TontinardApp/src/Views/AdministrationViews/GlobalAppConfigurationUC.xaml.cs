/*
 * Loads the single global configuration record and the frequency list from the administration
 * repository, copies the record into a view model that the control's own bindings read, and writes
 * edited values back on save. The repository entity is kept alongside the view model: saving,
 * archiving and license import each change that entity and pass it to
 * UpdateGlobalAppConfiguration. Archiving copies the accounting database file into a timestamped
 * file under an Archiv subfolder of the configured root path. License import reads an XML file,
 * checks its application id and signature, then stores the key and end date in both the entity and
 * the view model. If loading fails, the fields stay null and later button handlers end in their
 * own catch blocks.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TontinardApp.ModelViews;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;
using TtnEncryptDecrypt;

namespace TontinardApp.Views.AdministrationViews
{
    /// <summary>
    /// Interaction logic for GlobalAppConfigurationUC.xaml
    /// </summary>
    public partial class GlobalAppConfigurationUC : UserControl, IDisposable
    {
        /// <summary>
        /// Set once the first Dispose call has run, so any later call returns at once.
        /// </summary>
        private bool _disposed;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GlobalAppConfigurationUC));

        private GlobalAppConfigurationViewModel _GlobalAppConfigurationViewModel;

        private IAdministrationRepository _administrationRepository;
        /// <summary>
        /// Entity returned by the repository; edits are copied onto this same object before each
        /// update, so it must be loaded before any button handler runs.
        /// </summary>
        private GlobalAppConfiguration _GlobalAppConfiguration;
        private List<Frequency> _lstFrequencies;
        private Frequency _Frequency;
        /// <summary>
        /// Folder name joined under AppDatabaseAchivRootPath, so archives land in Root\Archiv\
        /// rather than in the root itself.
        /// </summary>
        private const string ARCHIV_SUBDIR = "Archiv";

        public GlobalAppConfigurationUC(IAdministrationRepository administrationRepository)
        {
            // Must run before loading, because GetGlobalAppConfiguration fills CbxFrequency, which
            // exists only after InitializeComponent.
            InitializeComponent();

            _administrationRepository = administrationRepository;
            GetGlobalAppConfiguration();

            // Set after loading because the control raises no change notification for
            // CurrentGlobalAppConfigurationViewModel; bindings read the view model when the
            // DataContext is assigned.
            this.DataContext = this;
        }

        private void GetGlobalAppConfiguration()
        {
            try
            {
                _lstFrequencies = _administrationRepository.GetFrequencies();
                CbxFrequency.ItemsSource = _lstFrequencies;
                _GlobalAppConfiguration = _administrationRepository.GetGlobalAppConfiguration();

                _GlobalAppConfigurationViewModel = new GlobalAppConfigurationViewModel
                {
                    AchivTimeOfDay = _GlobalAppConfiguration.AchivTimeOfDay,
                    AppDatabaseAchivRootPath = _GlobalAppConfiguration.AppDatabaseAchivRootPath,
                    ApplicationDeviceId = _GlobalAppConfiguration.ApplicationDeviceId,
                    ApplicationLicense = _GlobalAppConfiguration.ApplicationLicense,
                    InstallationDate = _GlobalAppConfiguration.InstallationDate,
                    FrequencyId = _GlobalAppConfiguration.FrequencyId,
                    GlobalAppConfigurationId = _GlobalAppConfiguration.GlobalAppConfigurationId,
                    IsAutoArchivActiv = _GlobalAppConfiguration.IsAutoArchivActiv,
                    LastArchivDate = _GlobalAppConfiguration.LastArchivDate,
                    MaxArchivFilesAllowed = _GlobalAppConfiguration.MaxArchivFilesAllowed,

                    LicenseEndDate = _GlobalAppConfiguration.LicenseEndDate
                };

                // Null if the stored FrequencyId matches no loaded frequency, which leaves the
                // combo box with no selection.
                _Frequency = _lstFrequencies.FirstOrDefault(f => f.FrequencyId == _GlobalAppConfigurationViewModel.FrequencyId);
                CbxFrequency.SelectedItem = _Frequency;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur de requête des données de configurations: " + ex?.Message  ?? " ");
                _logger.Error("Erreur de requête des données de configurations: ", ex);
            }            
        }

        /// <summary>
        /// Binding target for the XAML, reached through DataContext = this.
        /// </summary>
        public GlobalAppConfigurationViewModel CurrentGlobalAppConfigurationViewModel
        {
            get { return _GlobalAppConfigurationViewModel; }
            set { _GlobalAppConfigurationViewModel = value; }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps the frequency found at load time when the combo box has no selection.
                _Frequency = (CbxFrequency.SelectedItem == null)? _Frequency : (Frequency)CbxFrequency.SelectedItem;

                _GlobalAppConfiguration.AchivTimeOfDay = _GlobalAppConfigurationViewModel.AchivTimeOfDay;
                _GlobalAppConfiguration.AppDatabaseAchivRootPath = _GlobalAppConfigurationViewModel.AppDatabaseAchivRootPath;
                _GlobalAppConfiguration.ApplicationDeviceId = _GlobalAppConfigurationViewModel.ApplicationDeviceId;
                _GlobalAppConfiguration.ApplicationLicense = _GlobalAppConfigurationViewModel.ApplicationLicense;
                // Falls back to id 1 only when neither a selection nor a loaded frequency exists.
                _GlobalAppConfiguration.FrequencyId = _Frequency?.FrequencyId ?? 1;
                _GlobalAppConfiguration.GlobalAppConfigurationId = _GlobalAppConfigurationViewModel.GlobalAppConfigurationId;
                _GlobalAppConfiguration.InstallationDate = _GlobalAppConfigurationViewModel.InstallationDate;
                _GlobalAppConfiguration.IsAutoArchivActiv = _GlobalAppConfigurationViewModel.IsAutoArchivActiv;
                _GlobalAppConfiguration.LastArchivDate = _GlobalAppConfigurationViewModel.LastArchivDate;
                // LicenseEndDate is not copied back here; it changes only through license import.
                _GlobalAppConfiguration.MaxArchivFilesAllowed = _GlobalAppConfigurationViewModel.MaxArchivFilesAllowed;

                _administrationRepository.UpdateGlobalAppConfiguration(_GlobalAppConfiguration);
            }
            catch(Exception ex)
            {
                _logger.Error("Error by update Configuration", ex);
                MessageBox.Show("Erreur de modification des données de configurations: " + ex?.Message ?? " ");
                _logger.Error("Erreur de modification des données de configurations: ", ex);
            }            
        }

        /// <summary>
        /// Only fills the text box with the chosen folder; nothing is stored until Save is clicked.
        /// </summary>
        private void BtnChangeAppDatabaseAchivRootPath_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = dialog.ShowDialog();
            if(result == System.Windows.Forms.DialogResult.OK)
            {
                tbxAppDatabaseAchivRootPath.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Retourne le chemin d'enregistrement du fichier database archivé
        /// </summary>
        private string GetArchivDestinationFilePath()
        {            
            // The "yyyyddMHHmmss" pattern puts the day before the month and uses an unpadded
            // month, e.g. 2024-03-07 14:05:09 gives "2024073140509".
            return Path.Combine(_GlobalAppConfigurationViewModel.AppDatabaseAchivRootPath, ARCHIV_SUBDIR, DateTime.Now.ToString("yyyyddMHHmmss") + "_" + MainWindow.AccountingDatabaseFileName);
        }

        /// <summary>
        /// Source path comes from static MainWindow members, so it follows whatever database file
        /// the main window is using.
        /// </summary>
        private string GetDatabaseSourceFileToArchivPath()
        {
            return Path.Combine(MainWindow.AccountingDatabaseFileRootDir, MainWindow.AccountingDatabaseFileName);
        }

        private void BtnCreateArchiv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string destination = GetArchivDestinationFilePath();
                // For Root\Archiv\name.db this gives Root\Archiv, created on first use.
                string dirPath = new FileInfo(destination).Directory.FullName;
                if(!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                // File.Copy without overwrite throws if the target exists, so two archives made
                // within the same second end in the catch block.
                File.Copy(GetDatabaseSourceFileToArchivPath(), destination);
                MessageBox.Show("Archivage effectué avec succès");
                // LastArchivDate is updated only after the copy succeeded; the two DateTime.Now
                // reads can differ slightly.
                _GlobalAppConfigurationViewModel.LastArchivDate = DateTime.Now;
                _GlobalAppConfiguration.LastArchivDate = DateTime.Now;
                _administrationRepository.UpdateGlobalAppConfiguration(_GlobalAppConfiguration);
            }
            catch(Exception ex)
            {
                string errorMessage = ex?.Message ?? "";
                new TontinardYesNoMessageBox(string.Format("L'archivage du fichier de compatablilité a échoué: {0}", errorMessage), MessageType.Error, MessageButtons.Ok).ShowDialog();
                _logger.Error("La creation de l'archiv à échoué: ", ex);
            }                        
        }

        private void BtnImportLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = "XML files (*.xml)|*.xml";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    var licenseFilePath = dialog.FileName;
                    XmlDocument xml = new XmlDocument();
                    // With a null XmlResolver the document loads without fetching external
                    // entities or DTDs.
                    xml.XmlResolver = null;
                    xml.Load(licenseFilePath);

                    // SelectSingleNode returns null for a missing element, so a file lacking any
                    // of these three nodes throws here and ends in the catch.
                    var AppId = xml.SelectSingleNode("/SoftwareLicenseInformation/ApplicationId").InnerText;
                    var license = xml.SelectSingleNode("/SoftwareLicenseInformation/TtnLicenseKey").InnerText;
                    var endDate = xml.SelectSingleNode("/SoftwareLicenseInformation/EndDate").InnerText;

                    // The id check runs before signature verification, so a license made for
                    // another device is rejected without touching the signature code.
                    if(AppId != _GlobalAppConfiguration.ApplicationDeviceId)
                    {
                        new TontinardYesNoMessageBox("Échec: La license est corrompue. Elle ne peut être importée", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        return;
                    }

                    using (var svv = new SignVerifyEnvelope("Key"))
                    {                    
                        // A false result stops the import before anything is changed or stored.
                        if(!svv.VerifyXmlFileAndImport(TontinardUtils.APPLICATION_LICENSE_ROOT_DIR, TontinardUtils.APPLICATION_SIGNED_LICENSE_FILENAME, licenseFilePath))
                        {
                            new TontinardYesNoMessageBox("Échec: La license est corrompue. Elle ne peut être importée", MessageType.Error, MessageButtons.Ok).ShowDialog();
                            return;
                        }

                        // The key is assigned before the end date is parsed; if DateTime.Parse
                        // throws, the in-memory entity already holds the new key but nothing has
                        // been saved.
                        _GlobalAppConfiguration.ApplicationLicense = license;
                        // DateTime.Parse uses the current culture, so the EndDate text must match
                        // its date format.
                        _GlobalAppConfiguration.LicenseEndDate = DateTime.Parse(endDate);
                        _administrationRepository.UpdateGlobalAppConfiguration(_GlobalAppConfiguration);
                        _GlobalAppConfigurationViewModel.ApplicationLicense = license;
                        _GlobalAppConfigurationViewModel.LicenseEndDate = DateTime.Parse(endDate);
                    }

                    new TontinardYesNoMessageBox(String.Format("Votre license a été importée avec succès. Elle est valable jusqu'au {0}", _GlobalAppConfiguration.LicenseEndDate.ToString("dd-MM-yyyy")), MessageType.Success, MessageButtons.Ok).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Échec d'import de la license: " + ex.Message );
                _logger.Error("Fail to import license", ex);
            }                
        }

        /// <summary>
        /// Finalizer path; it clears the same references as an explicit Dispose.
        /// </summary>
        ~GlobalAppConfigurationUC()
        {
            Dispose(false);
        }       

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references to the repository, list, entity, view model and frequency; the
        /// disposing flag does not change what is cleared.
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
            
            if(_lstFrequencies != null)
            {
                _lstFrequencies = null;
            }
            
            if(_GlobalAppConfiguration != null)
            {
                _GlobalAppConfiguration = null;  
            }    
            
            if(_GlobalAppConfigurationViewModel != null)
            {
                _GlobalAppConfigurationViewModel = null;
            }
            if(_Frequency != null)
            {
                _Frequency = null;
            }

            _disposed = true;
        }
    }
}
