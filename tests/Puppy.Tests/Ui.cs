using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Puppy.Tests;

/// <summary>
/// Runs each test on one STA thread with a Windows Forms message loop, as the program's UI thread
/// runs, so that Form1's awaits come back to it. Mono's synchronization context posts to the thread that
/// made the first control, so the tests share that thread.
/// </summary>
static class Ui
{
    static readonly Control marshal = StartLoop();

    static Control StartLoop()
    {
        Control control = null;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            control = new Control();
            control.CreateControl();
            ready.Set();
            for (;;) Application.Run(); // 종료 (Application.Exit) quits the loop; the next test needs it again
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return control;
    }

    public static void Run(Func<Task> body)
    {
        var done = new TaskCompletionSource<bool>();
        marshal.BeginInvoke(new Action(async () =>
        {
            try
            {
                await body();
                // Mono's X11 driver can crash when the popups of one test, each on its own
                // thread, still draw while the next test runs: each test waits for its popups.
                await Until(() => !Application.OpenForms.OfType<NotificationForm>().Any());
                done.SetResult(true);
            }
            catch (Exception e) { done.SetException(e); }
        }));
        Assert.True(Task.WhenAny(done.Task, Task.Delay(60000)).Result == done.Task, "the UI test did not finish");
        done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Waits, letting the loop run, until the condition holds; fails after 5 s.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 250 && !condition(); i++) await Task.Delay(20);
        Assert.True(condition());
    }

    /// <summary>The shown popup whose message contains text, if any.</summary>
    public static NotificationForm Popup(string text) => Application.OpenForms.OfType<NotificationForm>()
        .LastOrDefault(f => f.Visible && f.Controls[0].Text.Contains(text));

    public static Panel Header(Form1 form) => form.Controls.OfType<Panel>().Single(p => !(p is RoundedPanel));

    public static bool Scrolling(MarqueeLabel marquee) =>
        (bool)typeof(MarqueeLabel).GetField("_marqueeEnabled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(marquee);

    /// <summary>Calls a protected event raiser, as a click of the user's would.</summary>
    public static void Raise(object target, string method, EventArgs e) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
}
