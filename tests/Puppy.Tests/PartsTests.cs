/*
 * Checks the parts that Form1 builds on, each run on the shared UI thread: when the marquee
 * scrolls, how a newer popup replaces an older one, and where a popup shown at the mouse lands
 * near the screen's corner.
 */
namespace Puppy.Tests;

/// <summary>
/// Rules of the parts that Form1 joins.
/// </summary>
public class PartsTests
{
    [Fact]
    public void Marquee_ScrollsOnlyANoticeWiderThanItself() => Ui.Run(() =>
    {
        using var marquee = new MarqueeLabel { Size = new Size(300, 24), Text = "짧은 공지" };
        marquee.SetMarqueeAuto(true);
        // Ui.Scrolling reads the private _marqueeEnabled field, so asking for auto scroll with a
        // notice that fits the 300 px label must leave it off.
        Assert.False(Ui.Scrolling(marquee));

        // Twenty repeats make the text far wider than 300 px, and only then does the same call
        // turn scrolling on.
        marquee.Text = string.Concat(Enumerable.Repeat("아주 긴 공지 ", 20));
        marquee.SetMarqueeAuto(true);
        Assert.True(Ui.Scrolling(marquee));
        marquee.SetMarqueeAuto(false);
        Assert.False(Ui.Scrolling(marquee));
        return Task.CompletedTask;
    });

    [Fact]
    public void Popup_ANewerOneReplacesTheOlder() => Ui.Run(async () =>
    {
        NotificationForm.ShowNotificationAtPoint("첫 번째 알림", new Point(100, 100));
        await Ui.Until(() => Ui.Popup("첫 번째") != null);
        NotificationForm.ShowNotificationAtPoint("두 번째 알림", new Point(100, 100));
        await Ui.Until(() => Ui.Popup("두 번째") != null && Ui.Popup("첫 번째") == null);
    });

    [Fact]
    public void PopupAtMouse_FlipsBeforeTheScreenEdge_AndStaysWhole() => Ui.Run(async () =>
    {
        var wa = Screen.PrimaryScreen.WorkingArea;
        // With the cursor 5 px inside the corner, the popup is expected to end 10 px left of and
        // above it, at wa.Right - 15 and wa.Bottom - 15, rather than 10 px right of and below it
        // as elsewhere.
        Cursor.Position = new Point(wa.Right - 5, wa.Bottom - 5);
        NotificationForm.ShowNotificationFormAtMousePosition("화면 오른쪽 아래 끝에서 띄운 조금 긴 알림입니다");
        NotificationForm popup = null;
        // Mono's X11 driver can report the window's first place for a moment after it is shown
        await Ui.Until(() => (popup = Ui.Popup("오른쪽 아래")) != null
            && new Point(popup.Right, popup.Bottom) == new Point(wa.Right - 15, wa.Bottom - 15));
        Assert.True(wa.Contains(popup.Bounds));
    });
}
