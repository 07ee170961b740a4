/*
 * Shows device, version and license details in a user control and lets the user import a signed
 * XML license file. On construction a device id is generated, and the global app configuration is
 * loaded and cached in _globalAppConfiguration, whose license fields fill the text boxes. Import
 * reads the chosen file and rejects it if its ApplicationId differs from the cached device id. It
 * then checks the file through SignVerifyEnvelope, and only after that writes the key and end date
 * into the cached configuration and saves it. Import depends on the cached configuration, so if
 * the initial load failed, import ends in its catch block.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.SoftwareInfo
{
    /// <summary>
    /// Logique d'interaction pour SoftwareInformation.xaml
    /// </summary>
    public partial class SoftwareInformation : UserControl, IDisposable
    {
        #region Variables
        /// <summary>
        /// One logger is shared by all instances and records initialization and import failures.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SoftwareInformation));

        private bool _disposed;
        private IAdministrationRepository _administrationRepository;
        /// <summary>
        /// Configuration loaded once at construction and shared by the display and the import
        /// handler, which changes it in place before saving it.
        /// </summary>
        private GlobalAppConfiguration _globalAppConfiguration;
        #endregion

        #region Constructors & Destructor
        public SoftwareInformation(IAdministrationRepository administrationRepository)
        {
            InitializeComponent();
            // A null repository throws before any field is stored.
            if (administrationRepository == null)
            {
                throw new ArgumentNullException("administrationRepository sould not be null");
            }
            _administrationRepository = administrationRepository;
            SetInitialData();

            DataContext = this;
        }
        ~SoftwareInformation()
        {
            Dispose(disposing: false);
        }

        private void SetInitialData()
        {
            try
            {
                // A device id is generated here for display; the import check compares against the
                // configuration's ApplicationDeviceId instead.
                TbxClientId.Text = TontinardUtils.GenarateDeviceId();

                _globalAppConfiguration = _administrationRepository.GetGlobalAppConfiguration();

                // The version text is a fixed literal, not read from assembly metadata.
                TbxAppVersion.Text = $"Version actuelle: {"1.0.0"}";
                // The end date is shown as dd/MM/yyyy HH:mm, using the stored license key as is.
                TbxAppLicence.Text = $"Licence: {_globalAppConfiguration.ApplicationLicense} - Expire le {_globalAppConfiguration.LicenseEndDate:dd/MM/yyyy HH:mm}";
                TbxAppInstallationDate.Text = $"{_globalAppConfiguration.InstallationDate:dd/MM/yyyy HH:mm}";
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the text boxes keep whatever values they already had.
                _logger.Error("Erreur d'initialisation des information sur l'application", ex);
            }

        }
        #endregion

        #region Events
        private void BtnImportLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A WinForms dialog limited to .xml files, opening in the user's Documents folder.
                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "XML files (*.xml)|*.xml",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                };
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var fileName = openFileDialog.FileName;

                    var document = new XmlDocument();
                    document.Load(fileName);

                    // SelectSingleNode returns null for a missing element, so a file lacking any
                    // of these three nodes throws here and is reported by the catch block.
                    var lAppDeviceId = document.SelectSingleNode("/SoftwareLicenseInformation/ApplicationId").InnerText;
                    var licenceKey = document.SelectSingleNode("/SoftwareLicenseInformation/TtnLicenseKey").InnerText;
                    var endDate = document.SelectSingleNode("/SoftwareLicenseInformation/EndDate").InnerText;
                    // The string comparison is exact and case-sensitive; on a mismatch nothing is
                    // verified or saved.
                    if (lAppDeviceId != _globalAppConfiguration.ApplicationDeviceId)
                    {
                        var yesNoMessageBox = new TontinardYesNoMessageBox("Échec: La license est corrompue. Elle ne peut être importée", MessageType.Error, MessageButtons.Ok);
                        yesNoMessageBox.ShowDialog();
                        return;
                    }
                    using (var verifyObj = new TtnEncryptDecrypt.SignVerifyEnvelope("Key"))
                    {
                        // A false result returns before the configuration is changed.
                        var verified = verifyObj.VerifyXmlFileAndImport(TontinardUtils.APPLICATION_LICENSE_ROOT_DIR, TontinardUtils.APPLICATION_SIGNED_LICENSE_FILENAME, fileName);
                        if (!verified)
                        {
                            var yesNoMessageBox = new TontinardYesNoMessageBox("Échec: La license est corrompue. Elle ne peut être importée", MessageType.Error, MessageButtons.Ok);
                            yesNoMessageBox.ShowDialog();
                            return;
                        }

                        // The key and end date come from the values read before verification.
                        _globalAppConfiguration.ApplicationLicense = licenceKey;
                        // DateTime.Parse uses the current culture. If it throws, the cached object
                        // already holds the new key, but the repository is not updated.
                        _globalAppConfiguration.LicenseEndDate = DateTime.Parse(endDate);
                        _administrationRepository.UpdateGlobalAppConfiguration(_globalAppConfiguration);
                    }

                    // The confirmation shows the end date as dd-MM-yyyy, unlike the dd/MM/yyyy
                    // HH:mm display above.
                    var yesNoMessageBox2 = new TontinardYesNoMessageBox($"Votre license a été importée avec succès. Elle est valable jusqu'au {_globalAppConfiguration.LicenseEndDate.ToString("dd-MM-yyyy")}", MessageType.Success, MessageButtons.Ok);
                    yesNoMessageBox2.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable XML file, is shown with its message and
                // logged with the full exception.
                MessageBox.Show("Échec d'import de la license: " + ex.Message);
                _logger.Error("Fail to import license", ex);
            }
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Free any external resource
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // After an explicit Dispose, the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the current object and its dependencies
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            //externals
            if (_administrationRepository != null)
            {
                // The reference is dropped, not disposed; the repository's owner manages its
                // lifetime.
                _administrationRepository = null;
            }

            _disposed = true;
        }
        #endregion
    }
}
