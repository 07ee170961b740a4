/*
 * Static helpers for password rules, a machine fingerprint and license checking.
 * IsValidSoftwaLicense needs APPLICATION_LICENSE_ROOT_DIR and APPLICATION_SIGNED_LICENSE_FILENAME
 * set first; it matches the license's ApplicationId to GenarateDeviceId, checks the end date,
 * verifies the signature, and then raises MAX_ALLOWED_ASSOCIATION.
 */
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using DeviceId;
using TtnEncryptDecrypt;



namespace TontinardApp.Utils
{
    public class TontinardUtils
    {
        public static string APPLICATION_LICENSE_ROOT_DIR;
        public static string APPLICATION_SIGNED_LICENSE_FILENAME;
        public static int MAX_ALLOWED_ASSOCIATION = 2;

        public const string PUBLIC_KEY_SUDDIR_IN_APP = "Key";
        public static string APPLICATION_REPORT_ROOT_DIR;
        public const string DUMMY_PASSWORD = "000000";


        private static readonly ILog _logger = LogManager.GetLogger(typeof(TontinardUtils)); 

        /// <summary>
        /// Needs at least one digit and at least six characters; the patterns are unanchored, so
        /// e.g. "abc123" passes and "12345" fails. Null input makes Regex throw, and that exception
        /// is rethrown.
        /// </summary>
        public static bool IsValidPass(string pass)
        {
            try
            {
                Regex regexPassDigit = new Regex("[0-9]+");
                Regex regexPassLen = new Regex(".{6,}");

                if (!regexPassDigit.IsMatch(pass))
                {
                    return false;
                }
                if (!regexPassLen.IsMatch(pass))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Combines processor id and motherboard serial; if that throws, a fresh random GUID is
        /// returned, which differs on every call and so cannot match a license ApplicationId.
        /// </summary>
        public static string GenarateDeviceId()
        {
            try
            {
                var deviceId = new DeviceIdBuilder()
                    .AddProcessorId()
                    .AddMotherboardSerialNumber();

                return deviceId.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("error", ex);
            }
            
            return Guid.NewGuid().ToString();
        }
        public static bool IsValidSoftwaLicense()
        {
            try
            {
                string filePath = Path.Combine(APPLICATION_LICENSE_ROOT_DIR, APPLICATION_SIGNED_LICENSE_FILENAME);

                XmlDocument doc = new XmlDocument();
                // Stops the loader from resolving external resources referenced by the file.
                doc.XmlResolver = null;
                doc.Load(filePath);

                string deviceId = doc.SelectSingleNode("/SoftwareLicenseInformation/ApplicationId").InnerText;
                string endDateStr = doc.SelectSingleNode("/SoftwareLicenseInformation/EndDate").InnerText;
                // The end date must match this exact pattern in invariant culture and is compared
                // with local time.
                DateTime endDate = DateTime.ParseExact(endDateStr, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                
                int maxGroup= int.Parse(doc.SelectSingleNode("/SoftwareLicenseInformation/MaxGroupAllowed").InnerText);

                // These false returns, like the signature one below, leave MAX_ALLOWED_ASSOCIATION
                // at its prior value.
                if (deviceId != GenarateDeviceId() || endDate < DateTime.Now) 
                {
                    return false;
                }

                using (TtnEncryptDecrypt.SignVerifyEnvelope var = new SignVerifyEnvelope(PUBLIC_KEY_SUDDIR_IN_APP))
                {
                    if (!var.VerifyXmlFile(filePath))
                    {
                        return false;
                    }
                }

                // Only a licence that passed every check raises the number of groups.
                MAX_ALLOWED_ASSOCIATION = maxGroup;
                return true;

            }
            catch (Exception ex)
            {
                // A missing node, a malformed date or number, or an unreadable file lands here and
                // resets the limit to 2.
                MAX_ALLOWED_ASSOCIATION = 2;
                _logger.Error("Error when try to read the license File ",ex);
            }
            return false;
        }
    }
}
