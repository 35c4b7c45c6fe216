/*
 * Sets a control's non-public DoubleBuffered property by reflection, so code outside the control's
 * subclasses can switch it.
 */
namespace Puppy
{
    public static class ControlExt
    {
        public static void DoubleBuffered(this Control control, bool enable)
        {
            var prop = typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            prop.SetValue(control, enable, null);
        }
    }
}
