// Stand-in for MaterialDesignColors: the App imports the namespace only; one small type keeps it.
namespace MaterialDesignColors
{
    public class Swatch
    {
        public Swatch(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
