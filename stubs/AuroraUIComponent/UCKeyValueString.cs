// Stand-in for the UI library's key/value text control (AuroraUIComponent.UserControls).
using System.Windows.Controls;

namespace AuroraUIComponent.UserControls
{
    public class UCKeyValueString : UserControl
    {
    }
}
