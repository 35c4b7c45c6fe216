/*
 * Each test gets its own temporary folder holding a 3-byte Puppy.exe and an HttpListener on a free
 * loopback port. It then calls Form1.DownloadUpdate directly with that path, so the running
 * program's file is never touched. Serve answers exactly one request, and the tests cover a
 * complete download, a cancel in the middle and a 404. xUnit makes a new instance for each test,
 * and Dispose closes the server and deletes the folder.
 */
using System.Net;
using System.Net.Sockets;

namespace Puppy.Tests;

/// <summary>
/// The update server is an HttpListener on this machine that serves a new Puppy.exe in chunks.
/// </summary>
public class UpdateTests : IDisposable
{
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "puppy-" + Guid.NewGuid().ToString("N"))).FullName;
    readonly string exe;
    readonly byte[] oldExe = { 1, 2, 3 };
    /// <summary>
    /// 3 * 1024 * 1024 = 3145728 bytes, which is exactly 48 chunks of 65536, so the progress labels
    /// come to "3 MB / 3 MB".
    /// </summary>
    readonly byte[] newExe = Enumerable.Range(0, 3 * 1024 * 1024).Select(i => (byte)i).ToArray();
    readonly HttpListener server = new HttpListener();
    readonly string url;

    public UpdateTests()
    {
        exe = Path.Combine(dir, "Puppy.exe");
        File.WriteAllBytes(exe, oldExe);
        // Port 0 lets the system choose a free port; the listener is stopped again so that the
        // HttpListener can bind that port.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        server.Prefixes.Add(url);
        server.Start();
    }

    public void Dispose()
    {
        server.Close();
        Directory.Delete(dir, true);
    }

    /// <summary>Answers one request with the new exe, 64 KB at a time, pausing between chunks.</summary>
    void Serve(int pauseMs) => Task.Run(async () =>
    {
        var context = await server.GetContextAsync();
        // Setting the length sends Content-Length, so total in DownloadUpdate is above zero and
        // the percent is computed; without it the percent stays at 0.
        context.Response.ContentLength64 = newExe.Length;
        try
        {
            for (int i = 0; i < newExe.Length; i += 65536)
            {
                // 65536 divides the array's length exactly, so no write reaches past its end.
                await context.Response.OutputStream.WriteAsync(newExe, i, 65536);
                // The pause slows the stream so that a cancel can arrive while chunks are still
                // coming.
                await Task.Delay(pauseMs);
            }
            context.Response.Close();
        }
        catch (HttpListenerException) { } // the client went away
    });

    /// <summary>The main window and the progress form that the update picture shows over it.</summary>
    static (Form1, UpdateProgressForm) Open()
    {
        var form = new Form1(false);
        form.Show();
        // The progress form is made and shown as PicUpdate_Click does, but no download is started,
        // so each test can call DownloadUpdate itself.
        var progress = new UpdateProgressForm(form);
        progress.Show();
        return (form, progress);
    }

    void AssertExeUntouched()
    {
        // Failure and cancel must leave the old bytes in place and must delete the partial .new
        // file.
        Assert.Equal(oldExe, File.ReadAllBytes(exe));
        Assert.False(File.Exists(exe + ".new"));
    }

    [Fact]
    public void CompleteDownload_ReplacesTheExe_KeepingTheOldOneAside() => Ui.Run(async () =>
    {
        var (form, progress) = Open();
        // The main window is disposed at the end of the test; DownloadUpdate closes the progress
        // form itself.
        using var window = form;
        var bar = progress.Controls.OfType<ProgressBar>().Single();
        var labels = progress.Controls.OfType<Label>().ToList();
        Serve(0);

        Assert.True(await form.DownloadUpdate(url + "Puppy.exe", exe, progress));
        Assert.Equal(newExe, File.ReadAllBytes(exe));
        Assert.Equal(oldExe, File.ReadAllBytes(exe + ".old"));
        Assert.False(File.Exists(exe + ".new"));
        // At the last chunk done equals total, so percent = 3145728 * 100 / 3145728 = 100.
        Assert.Equal(100, bar.Value);
        Assert.Contains(labels, l => l.Text == "3 MB / 3 MB");
        // The speed depends on timing, so only the label's ending is checked.
        Assert.Contains(labels, l => l.Text.EndsWith(" MB/s (100%)"));
        Assert.True(progress.IsDisposed);
    });

    [Fact]
    public void Cancel_StopsTheDownload_AndLeavesNoPartialFile() => Ui.Run(async () =>
    {
        var (form, progress) = Open();
        using var window = form;
        var bar = progress.Controls.OfType<ProgressBar>().Single();
        var cancel = progress.Controls.OfType<ModernButton>().Single();
        Serve(50);

        var update = form.DownloadUpdate(url + "Puppy.exe", exe, progress);
        // Waiting for the first reported chunk makes the cancel land in the middle of the stream
        // rather than before the request.
        await Ui.Until(() => bar.Value > 0);
        // The cancel is expected to cancel progress.CTS, so the pending read throws, the catch
        // deletes the .new file, and because the token is cancelled it shows the cancel message
        // rather than the failure message.
        cancel.PerformClick(); // 취소
        Assert.False(await update);
        AssertExeUntouched();
        await Ui.Until(() => Ui.Popup("취소") != null);
    });

    [Fact]
    public void Failure_ClosesTheProgress_AndShowsTheReason() => Ui.Run(async () =>
    {
        var (form, progress) = Open();
        using var window = form;
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            // A 404 makes EnsureSuccessStatusCode throw before any file is created, so the catch's
            // delete finds no .new file and the exe stays as it was.
            context.Response.StatusCode = 404;
            context.Response.Close();
        });

        Assert.False(await form.DownloadUpdate(url + "Puppy.exe", exe, progress));
        AssertExeUntouched();
        Assert.True(progress.IsDisposed);
        await Ui.Until(() => Ui.Popup("업데이트 실패") != null);
    });
}
