/*
 * Builds Form1 on the shared UI thread and checks what a user sees on start: the header's parts,
 * the home page, the auto-scroll button with its popup at the mouse, and the notice shown after a
 * restart. The last test instead runs two real copies of the program to see that the second start
 * ends the first.
 */
using System.Configuration;
using System.Diagnostics;
using Microsoft.Web.WebView2.WinForms;

namespace Puppy.Tests;

public class StartTests
{
    [Fact]
    public void MainWindow_ShowsLogoVersionScrollingNoticeAndHomePage() => Ui.Run(async () =>
    {
        // Passing false means no earlier copy was ended, so the Shown handler must show no notice;
        // the check after the one-second wait relies on this.
        using var form = new Form1(false);
        form.Show();
        var header = Ui.Header(form);
        var body = form.Controls.OfType<RoundedPanel>().Single();
        var marquee = header.Controls.OfType<MarqueeLabel>().Single();

        Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
        Assert.Contains(Program.DisplayVersion, form.Text);
        Assert.Contains(header.Controls.OfType<PictureBox>(), p => p.Image?.Size == Resource.puppy_logo.Size);
        Assert.Contains(header.Controls.OfType<Label>(), l => l.Text == Program.DisplayVersion);
        Assert.Equal(ConfigurationManager.AppSettings["Notice"], marquee.Text);
        // The constructor sets btnAuto.Checked and calls SetMarqueeAuto, so this holds only if the
        // configured Notice is wider than the marquee, which at 96 DPI is 900 - 160 - 180 = 560
        // px.
        Assert.True(Ui.Scrolling(marquee));
        // The body touches the header's bottom edge only when the Top header is docked before the
        // Fill panel; the other order would put the page under the header.
        Assert.Equal(header.Bottom, body.Top);
        var web = body.Controls.OfType<WebView2>().Single();
        Assert.Equal(new Uri(ConfigurationManager.AppSettings["HomeUrl"]), web.Source);
        Assert.Equal(DockStyle.Fill, web.Dock);

        await Task.Delay(1000);
        Assert.Null(Ui.Popup("종료하고"));
    });

    [Fact]
    public void AutoButton_StopsAndRestartsTheScroll_TellingItBesideTheMouse() => Ui.Run(async () =>
    {
        using var form = new Form1(false);
        form.Show();
        var auto = Ui.Header(form).Controls.OfType<AutoImgButton>().Single();
        var marquee = Ui.Header(form).Controls.OfType<MarqueeLabel>().Single();
        // A fixed cursor makes the popup's place predictable: it is expected 10 px right of and
        // below the cursor, so (300, 300) gives (310, 310).
        Cursor.Position = new Point(300, 300);

        // Ui.Raise calls the protected OnClick, and the test expects it to clear Checked, so
        // CheckedChanged turns the scroll off and shows the message at the mouse.
        Ui.Raise(auto, "OnClick", EventArgs.Empty);
        Assert.False(Ui.Scrolling(marquee));
        await Ui.Until(() => Ui.Popup("꺼짐")?.Location == new Point(310, 310));
        // Moving the cursor while the popup is open must move the popup too, keeping the same 10
        // px offset: (400, 350) gives (410, 360).
        Cursor.Position = new Point(400, 350);
        await Ui.Until(() => Ui.Popup("꺼짐")?.Location == new Point(410, 360));

        Ui.Raise(auto, "OnClick", EventArgs.Empty);
        Assert.True(Ui.Scrolling(marquee));
        await Ui.Until(() => Ui.Popup("켜짐") != null);
    });

    [Fact]
    public void RestartedCopy_SaysTheEarlierOneWasEnded() => Ui.Run(async () =>
    {
        // True makes the Shown handler show the notice that an earlier copy was ended, placed at
        // the form's Location.
        using var form = new Form1(true);
        form.Show();
        await Ui.Until(() => Ui.Popup("종료하고") != null);
    });

    [Fact]
    public void SecondStart_EndsTheFirstCopy()
    {
        // Mono names a process after the runtime's file, so a copy of it named Puppy runs each
        // copy under the name that the launcher looks for.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "puppy-" + Guid.NewGuid().ToString("N"))).FullName;
        // A copy of the running host, named Puppy and made executable, is started with Puppy.exe
        // as its argument, so each copy is found under that name.
        string host = Path.Combine(dir, "Puppy");
        File.Copy(Process.GetCurrentProcess().MainModule.FileName, host);
        Process.Start("chmod", $"+x \"{host}\"").WaitForExit();
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Puppy.exe");

        var first = Process.Start(host, $"\"{exe}\"");
        Process second = null;
        try
        {
            // Four seconds give the first copy time to start its window before the second one
            // looks for it.
            Thread.Sleep(4000);
            Assert.False(first.HasExited);
            second = Process.Start(host, $"\"{exe}\"");
            // The second start must end the first within ten seconds and then stay running itself.
            Assert.True(first.WaitForExit(10000));
            Thread.Sleep(1000);
            Assert.False(second.HasExited);
        }
        finally
        {
            // Copies still running are killed so that the temporary folder can be deleted.
            foreach (var p in new[] { first, second })
                if (p != null && !p.HasExited) p.Kill();
            Directory.Delete(dir, true);
        }
    }
}
