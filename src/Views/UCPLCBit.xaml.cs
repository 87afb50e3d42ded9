/*
 * Hands out shared monitor view models and holds the code-behind for two bit-monitor controls.
 * PLCStatic keeps four lazily created instances: one for M bits, one for every other bit device,
 * one for D words and one for every other word device. The first call for a kind fixes its
 * environment, device ID and network type, and later calls get that same instance whatever they
 * pass. UCPLCBit and UCPLCBitSmall share two identical handlers that drop keyboard focus on Enter
 * in a filter box, or on a mouse press while a text box has focus.
 */
using Aurora;
using Aurora.View;
using PropertyTools.DataAnnotations;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AuroraPLC.Views
{
    public class PLCStatic
    {
        public static bool IsViewEnabled { get; set; } = true;
        readonly static object _lockBitVM = new();
        readonly static object _lockWordVM = new();
        private static UCPLCBitViewModel ViewModelBitMonitor { get; set; }
        private static UCPLCBitViewModel ViewModelMBitMonitor { get; set; }
        private static UCPLCWordViewModel ViewModelWordMonitor { get; set; }
        private static UCPLCWordViewModel ViewModelDWordMonitor { get; set; }
        /// <summary>
        /// Any device other than M, including the default B, shares ViewModelBitMonitor, so a later
        /// request for another bit device still gets the view model built for the first one.
        /// </summary>
        public static UCPLCBitViewModel GetInstanceBitVM(IAuroraEnvironment auroraEnv, string deviceID, ePLCNetType netType, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.B)
        {
            if (device == PLCBase.ePLCDevice.M)
            {
                if (ViewModelMBitMonitor == null)
                {
                    // Checks again under the lock, so a caller that waited behind another reuses
                    // the instance just built; the M and non-M bit instances share _lockBitVM.
                    lock (_lockBitVM)
                    {
                        if (ViewModelMBitMonitor == null)
                        {
                            ViewModelMBitMonitor = new UCPLCBitViewModel(auroraEnv, deviceID, netType, device);
                        }
                    }
                }
                return ViewModelMBitMonitor;
            }

            if (ViewModelBitMonitor == null)
            {
                lock (_lockBitVM)
                {
                    if (ViewModelBitMonitor == null)
                    {
                        ViewModelBitMonitor = new UCPLCBitViewModel(auroraEnv, deviceID, netType, device);
                    }
                }
            }
            return ViewModelBitMonitor;
        }
        /// <summary>
        /// Same pattern as the bit getter: D gets its own instance, and every other device,
        /// including the default W, shares one.
        /// </summary>
        public static UCPLCWordViewModel GetInstanceWordVM(IAuroraEnvironment auroraEnv, string deviceID, ePLCNetType netType, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.W)
        {
            if (device == PLCBase.ePLCDevice.D)
            {
                if (ViewModelDWordMonitor == null)
                {
                    lock (_lockWordVM)
                    {
                        if (ViewModelDWordMonitor == null)
                        {
                            ViewModelDWordMonitor = new UCPLCWordViewModel(auroraEnv, deviceID, netType, device);
                        }
                    }
                }
                return ViewModelDWordMonitor;
            }

            if (ViewModelWordMonitor == null)
            {
                lock (_lockWordVM)
                {
                    if (ViewModelWordMonitor == null)
                    {
                        ViewModelWordMonitor = new UCPLCWordViewModel(auroraEnv, deviceID, netType, device);
                    }
                }
            }
            return ViewModelWordMonitor;
        }
    }

    /// <summary>
    /// UCPLCBit.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCPLCBit : UserControl
    {
        public UCPLCBit()
        {
            InitializeComponent();
        }

        #region UI Event Handlers 

        private void Filter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && sender is AuroraUIComponent.UserControls.UCKeyValueString uc)
            {
                // Clears the logical focus inside the control's focus scope as well as keyboard
                // focus; Enter from any other sender is ignored.
                DependencyObject scope = FocusManager.GetFocusScope(uc);
                FocusManager.SetFocusedElement(scope, null);
                Keyboard.ClearFocus();
            }
        }

        private void Filter_LBDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // Acts only when a text box holds keyboard focus, and uses the sender's focus
                // scope, so other presses leave focus as it is.
                if (Keyboard.FocusedElement is TextBox)
                {
                    DependencyObject scope = FocusManager.GetFocusScope((DependencyObject)sender);
                    FocusManager.SetFocusedElement(scope, null);
                    Keyboard.ClearFocus();
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// UCPLCBitSmall.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCPLCBitSmall : UserControl
    {
        public UCPLCBitSmall()
        {
            InitializeComponent();
        }
        #region UI Event Handlers 

        /// <summary>
        /// Identical to the UCPLCBit handler.
        /// </summary>
        private void Filter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && sender is AuroraUIComponent.UserControls.UCKeyValueString uc)
            {
                DependencyObject scope = FocusManager.GetFocusScope(uc);
                FocusManager.SetFocusedElement(scope, null);
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Identical to the UCPLCBit handler, including the text-box check.
        /// </summary>
        private void Filter_LBDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                if (Keyboard.FocusedElement is TextBox)
                {
                    DependencyObject scope = FocusManager.GetFocusScope((DependencyObject)sender);
                    FocusManager.SetFocusedElement(scope, null);
                    Keyboard.ClearFocus();
                }
            }
        }

        #endregion
    }
}
