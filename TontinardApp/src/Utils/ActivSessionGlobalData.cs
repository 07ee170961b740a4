/*
 * Holds one settable customer name string for session-wide use.
 */
namespace TontinardApp.Utils
{
    public class ActivSessionGlobalData
    {
        public string CustomerName { get; set; }

    }
}
