/*
 * Static constants and lookup tables shared across the model: contract pack codes, currency names,
 * customer type codes, frequency codes and tontine type codes, each group paired with a dictionary
 * that maps a code to its display text. The dictionaries use the default case-sensitive comparer,
 * so a key must match its constant exactly.
 */
using System.Collections.Generic;

namespace TontinardDtos
{
    public static class TontinardModelUtils
    {

        public const string SUPERADMIN_USER_LOGIN = "superadmin";
        public const string SUPERADMIN_INITIAL_DUMMY_PASSWORD = "admin123";

        //Contract pack code
        public const string AccountingSimple10 = "AccountingSimple10";
        public const string AccountingSimple20 = "AccountingSimple20";
        public const string AccountingPremium = "AccountingPremium";
        public const string AccountingGold = "AccountingGold";

        //Currency
        public const string CurrencyEuro = "Euro";
        public const string CurrencyFCFA = "FCFA";
        public const string CurrencyUSD = "USD";
        public const string CurrencyGBP = "GBP";
        public const string CurrencyYuan = "Yuan";
        public const string CurrencySAR = "SAR";
        public const string CurrencyINR = "INR";

        /// <summary>
        /// Maps each contract pack code to its spaced display name; the indexer throws
        /// KeyNotFoundException for a code that is not listed, while TryGetValue does not throw.
        /// </summary>
        public static readonly Dictionary<string, string> ContractPackCodeMapp = new Dictionary<string, string>
        {
            {AccountingSimple10, "Accounting Simple 10" },
            {AccountingSimple20, "Accounting Simple 20" },
            {AccountingPremium, "Accounting Premium" },
            {AccountingGold, "Accounting Gold" }
        };

        /// <summary>
        /// Maps a currency name to the symbol or text shown after amounts; FCFA and SAR map to
        /// their own text.
        /// </summary>
        public static readonly Dictionary<string, string> CurrencyMapp = new Dictionary<string, string>
        {
            {CurrencyEuro, "€" },
            {CurrencyFCFA, "FCFA" },
            {CurrencyUSD, "$" },
            {CurrencyGBP, "£" },
            {CurrencyYuan, "元" },
            {CurrencySAR, "SAR" },
            {CurrencyINR, "₹" }
        };

        public const string CustomerTypStandart = "STD";
        public const string CustomerTypPAS = "PAS";
        public const string CustomerTypSEC = "SEC";

        /// <summary>
        /// Each value pairs a French label with a flag that is true for STD and PAS and false for
        /// SEC.
        /// </summary>
        public static readonly Dictionary<string, KeyValuePair<string, bool>> CustomerTypMapp = new Dictionary<string, KeyValuePair<string, bool>>
        {
            { CustomerTypStandart, new KeyValuePair<string, bool>( "Réunion, groupe et tontine",true ) },
            {CustomerTypPAS, new KeyValuePair<string, bool>( "Association à but non lucratif",true ) },
            { CustomerTypSEC, new KeyValuePair<string, bool>( "Petite entreprise et/ou commerce", false) }
        };

        public const string FrequencyD = "D";
        public const string FrequencyW = "W";
        public const string FrequencyM = "M";
        public const string FrequencyY = "Y";

        /// <summary>
        /// Codes D, W, M and Y map to the French words for daily, weekly, monthly and yearly.
        /// </summary>
        public static readonly Dictionary<string, string> FrequencyMapp = new Dictionary<string, string>
        {
            {FrequencyD, "Journalier" },
            {FrequencyW, "Hebdomadaire" },
            {FrequencyM, "Mensuel" },
            {FrequencyY, "Annuel" }
        };

        public const string TontineTypeVA = "VA";
        public const string TontineTypeCL = "CL";

        /// <summary>
        /// Maps VA and CL to French labels for an auction tontine and a classic tontine.
        /// </summary>
        public static readonly Dictionary<string, string> TontineTypeMapp = new Dictionary<string, string>
        {
            {TontineTypeVA, "Vente aux enchères" },
            {TontineTypeCL, "Tontine Classique" }
        };
    }
}
