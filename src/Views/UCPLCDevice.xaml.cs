using Aurora;
using System.Windows;
using System.Windows.Controls;

namespace AuroraPLC.Views
{
    /// <summary>
    /// UCPLCDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCPLCDevice : UserControl
    {
        /// <summary>
        /// Visual host for the controller device view. It has no logic of its own.
        /// </summary>
        public UCPLCDevice()
        {
            InitializeComponent();
        }
    }
}
