/*
 * Holds the global configuration values (license, install date, device id, automatic archive
 * settings) for data binding. Every setter goes through Set, which stores the value and then
 * raises PropertyChanged with the name of the calling property.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TontinardApp.ModelViews
{
    /// <summary>
    /// The fields of GlobalAppConfiguration, telling the bound controls of each change.
    /// </summary>
    public class GlobalAppConfigurationViewModel : INotifyPropertyChanged
    {
        private int _GlobalAppConfigurationId;
        private DateTime _LicenseEndDate;
        private DateTime _InstallationDate;
        private string _ApplicationDeviceId;
        private string _ApplicationLicense;
        private bool _IsAutoArchivActiv;
        private string _AppDatabaseAchivRootPath;
        private TimeSpan _AchivTimeOfDay;
        private int _FrequencyId;
        private int _MaxArchivFilesAllowed;
        private DateTime _LastArchivDate;

        public int GlobalAppConfigurationId { get => _GlobalAppConfigurationId; set => Set(ref _GlobalAppConfigurationId, value); }
        public DateTime LicenseEndDate { get => _LicenseEndDate; set => Set(ref _LicenseEndDate, value); }
        public DateTime InstallationDate { get => _InstallationDate; set => Set(ref _InstallationDate, value); }
        public string ApplicationDeviceId { get => _ApplicationDeviceId; set => Set(ref _ApplicationDeviceId, value); }
        public string ApplicationLicense { get => _ApplicationLicense; set => Set(ref _ApplicationLicense, value); }
        public bool IsAutoArchivActiv { get => _IsAutoArchivActiv; set => Set(ref _IsAutoArchivActiv, value); }
        public string AppDatabaseAchivRootPath { get => _AppDatabaseAchivRootPath; set => Set(ref _AppDatabaseAchivRootPath, value); }
        public TimeSpan AchivTimeOfDay { get => _AchivTimeOfDay; set => Set(ref _AchivTimeOfDay, value); }
        public int FrequencyId { get => _FrequencyId; set => Set(ref _FrequencyId, value); }
        public int MaxArchivFilesAllowed { get => _MaxArchivFilesAllowed; set => Set(ref _MaxArchivFilesAllowed, value); }
        public DateTime LastArchivDate { get => _LastArchivDate; set => Set(ref _LastArchivDate, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name. The event is
        /// raised even when the new value equals the old one, so every assignment refreshes the
        /// bound controls.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
