/*
 * Exposes a WPF window's native handle as a Windows Forms IWin32Window, so Windows Forms calls
 * expecting one can accept a WPF window.
 */
using System.Windows;
using System.Windows.Interop;

namespace Rave {
    public class Wpf32Window : System.Windows.Forms.IWin32Window {
        private System.IntPtr _handle;

        public Wpf32Window(System.Windows.Window wpfWindow) {
            // The handle is read once here, so a window whose native handle is not yet created
            // leaves it zero.
            this.Handle = new WindowInteropHelper(wpfWindow).Handle;
        }

        public System.IntPtr Handle {
            get {
                return _handle;
            }
            private set {
                _handle = value;
            }
        }
    }

}
