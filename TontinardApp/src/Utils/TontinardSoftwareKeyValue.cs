/*
 * Plain pair of strings, Signature and CustumerKey, with no behavior.
 */
namespace TontinardApp.Utils
{
    public class TontinardSoftwareKeyValue
    {
        public string Signature { get; set; }
        public string CustumerKey { get; set; }
    }
}
