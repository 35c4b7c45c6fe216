/*
 * Drives the window into the tray and back through the header's hide button, the tray menu and the
 * tray icon's clicks, and checks that Exit removes the tray icon and disposes the window.
 */
using Microsoft.Web.WebView2.WinForms;

namespace Puppy.Tests;

public class TrayTests
{
    [Fact]
    public void Hide_ShrinksIntoTheTray_AndOpenBringsItBack() => Ui.Run(async () =>
    {
        using var form = new Form1(false);
        form.Show();
        var bounds = form.Bounds;
        var web = form.Controls.OfType<RoundedPanel>().Single().Controls.OfType<WebView2>().Single();

        // The hide button is the only ModernButton in the header, and its click runs HideToTray.
        Ui.Header(form).Controls.OfType<ModernButton>().Single().PerformClick();
        await Ui.Until(() => !form.Visible);
        // Once hidden, the window must keep its pre-hide Bounds and full Opacity, and the reopen
        // check below compares against the same bounds.
        Assert.Equal(bounds, form.Bounds);
        Assert.Equal(1.0, form.Opacity);

        // the popup stands left of the 40px tray box, whole on the screen
        NotificationForm popup = null;
        await Ui.Until(() => (popup = Ui.Popup("트레이")) != null);
        var wa = Screen.PrimaryScreen.WorkingArea;
        Assert.True(wa.Contains(popup.Bounds));
        // HideToTray puts the popup's left edge at tray.X - popup.Width with tray.X = wa.Right -
        // 40, so its right edge is wa.Right - 40; its top edge is wa.Bottom - popup.Height, so its
        // bottom edge is wa.Bottom.
        Assert.Equal(wa.Right - 40, popup.Right);
        Assert.Equal(wa.Bottom, popup.Bottom);

        // Items[0] runs ShowFromTray, which animates only while the window is hidden.
        form.trayIcon.ContextMenuStrip.Items[0].PerformClick(); // 열기
        await Ui.Until(() => form.Visible && form.Bounds == bounds && form.Opacity == 1.0 && web.Visible);

        // a show that cuts a hide short: the hide gives way, and the window comes back whole
        var animator = new TrayAnimator(form);
        // A second animator on the same form uses Point.Empty as the tray point; the 50 ms delay
        // lets the hide begin before the show interrupts it.
        var hiding = animator.HideTo(Point.Empty);
        await Task.Delay(50);
        await animator.ShowFrom(Point.Empty);
        await hiding;
        Assert.True(form.Visible && form.Bounds == bounds && web.Visible);
    });

    [Fact]
    public void TrayIcon_LeftClickOpensTheHiddenWindow_RightClickLeavesItForTheMenu() => Ui.Run(async () =>
    {
        using var form = new Form1(false);
        form.Show();
        form.Hide();

        // The MouseClick handler acts only on the left button, so after a right click the window
        // must still be hidden 300 ms later.
        Ui.Raise(form.trayIcon, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
        await Task.Delay(300);
        Assert.False(form.Visible);

        Ui.Raise(form.trayIcon, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        await Ui.Until(() => form.Visible && form.Opacity == 1.0);
    });

    [Fact]
    public void Exit_HidesTheTrayIconAndEndsTheProgram() => Ui.Run(() =>
    {
        // There is no using here, because Exit is expected to dispose the form itself.
        var form = new Form1(false);
        form.Show();

        // Items[1] hides the tray icon and calls Application.Exit; Ui restarts the message loop
        // afterwards for the next test.
        form.trayIcon.ContextMenuStrip.Items[1].PerformClick(); // 종료
        Assert.False(form.trayIcon.Visible);
        Assert.True(form.IsDisposed);
        return Task.CompletedTask;
    });
}
