using TontinardDtos;

namespace TontinardApp.ModelViews
{
    /// <summary>
    /// A currency as an item of the currency combo box.
    /// </summary>
    public class CurrencyModelView : Currency
    {
    }
}
