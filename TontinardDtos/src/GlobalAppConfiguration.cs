/*
 * Entity holding installation-wide settings: license end and installation dates, device id and
 * license text, and automatic archiving options with a root path, time of day, frequency, maximum
 * file count and last archive date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class GlobalAppConfiguration
    {
        [Key]
        public int GlobalAppConfigurationId { get; set; }

        [Required]
        public DateTime LicenseEndDate { get; set; }

        [Required]
        public DateTime InstallationDate { get; set; }

        [Required]
        public string ApplicationDeviceId { get; set; }
        public string ApplicationLicense { get; set; }
        public bool IsAutoArchivActiv { get; set; }

        [Required]
        public string AppDatabaseAchivRootPath { get; set; }
        public TimeSpan AchivTimeOfDay { get; set; }

        public int FrequencyId { get; set; }

        [Required]
        public int MaxArchivFilesAllowed { get; set; }
        public DateTime LastArchivDate { get; set; }

    }
}
