// Stand-in for the .NET 4.7 DPI members that Mono's Windows Forms lacks: Control.DeviceDpi,
// Form.DpiChanged and DpiChangedEventArgs. Compiled only where the build uses Mono's Windows Forms.
namespace System.Windows.Forms;

public class DpiChangedEventArgs : EventArgs
{
    public int DeviceDpiNew { get; set; }
}

public static class DpiMembers
{
    extension(Control control)
    {
        /// <summary>
        /// Mono draws every window at the screen's DPI.
        /// </summary>
        public int DeviceDpi
        {
            get
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                    return (int)Math.Round(g.DpiX);
            }
        }
    }

    extension(Form form)
    {
        /// <summary>
        /// Mono moves no window between monitors of different DPI, so the event is never raised
        /// and handlers added to it are not kept.
        /// </summary>
        public EventHandler<DpiChangedEventArgs> DpiChanged
        {
            get => null;
            set { }
        }
    }
}
