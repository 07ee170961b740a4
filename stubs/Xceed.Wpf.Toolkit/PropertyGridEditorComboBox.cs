// Stand-in for Extended.Wpf.Toolkit (Xceed): the property grid's combo box editor, a plain ComboBox.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public class PropertyGridEditorComboBox : ComboBox
    {
    }
}
