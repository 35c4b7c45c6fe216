using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Puppy
{
    /// <summary>
    /// Moves one form between its normal bounds and a tray point, hiding the embedded WebView2
    /// while the form shrinks or grows and fades.
    /// </summary>
    public class TrayAnimator
    {
        private readonly Form _form;
        private Rectangle _lastBounds;
        private CancellationTokenSource _cts;

        // 타이머 해상도 조절을 위한 Win32 API (선택 사항이지만 부드러움에 도움됨)
        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern uint timeBeginPeriod(uint period);
        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
        private static extern uint timeEndPeriod(uint period);

        public TrayAnimator(Form form)
        {
            _form = form;
        }

        private void ToggleWebView(bool show)
        {
            foreach (Control c in _form.Controls)
            {
                if (c is Panel p && p.Controls.Count > 0)
                {
                    foreach (Control child in p.Controls)
                    {
                        if (child is Microsoft.Web.WebView2.WinForms.WebView2 wv)
                        {
                            if (wv.Visible != show) wv.Visible = show;
                            return;
                        }
                    }
                }
            }
        }

        private async Task<bool> AnimateAsync(Point startPos, Point endPos, float startOpacity, float endOpacity, bool isHiding)
        {
            // A new call cancels any animation still running, so two loops never drive the same
            // form at once. Returns false when cancelled, so the caller leaves the form to the
            // newer call.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // The WebView2 is hidden before the first frame and only shown again once the final
            // bounds are restored.
            ToggleWebView(false);
            _form.Refresh();
            int steps = 20; // 프레임 수
            timeBeginPeriod(1); // 타이머 정밀도 증가

            try
            {
                // With 20 steps the loop runs 21 frames, from t = 0 to t = 1 inclusive.
                for (int i = 0; i <= steps; i++)
                {
                    if (token.IsCancellationRequested || _form.IsDisposed) break;

                    float t = Ease((float)i / steps);
            
                    int curX = Lerp(startPos.X, endPos.X, t);
                    int curY = Lerp(startPos.Y, endPos.Y, t);
                    int curW, curH;

                    if (isHiding)
                    {
                        // Size never falls below 40 pixels; a 400-wide form at t = 0.9 gives 40,
                        // and at t = 1 gives 40 rather than 0.
                        curW = Math.Max(40, (int)(_lastBounds.Width * (1 - t)));
                        curH = Math.Max(40, (int)(_lastBounds.Height * (1 - t)));
                    }
                    else
                    {
                        curW = Math.Max(40, (int)(_lastBounds.Width * t));
                        curH = Math.Max(40, (int)(_lastBounds.Height * t));
                    }

                    float curOpacity = startOpacity + (endOpacity - startOpacity) * t;

                    _form.SetBounds(curX, curY, curW, curH);
                    _form.Opacity = curOpacity;

                    // When this delay is cancelled the loop ends by exception, caught below; the
                    // finally block still ends the 1 ms timer period.
                    await Task.Delay(5, token); 
                }
            }
            catch (TaskCanceledException) { }
            catch (ObjectDisposedException) { }
            catch (Exception) {}
            finally
            {
                timeEndPeriod(1);
            }
            return !token.IsCancellationRequested;
        }

        public async Task HideTo(Point target)
        {
            if (_form.IsDisposed) return;
            // The bounds saved here are restored after hiding and reused as the target bounds by
            // ShowFrom.
            _lastBounds = _form.Bounds;
            if (await AnimateAsync(_form.Location, target, 1f, 0f, true) && !_form.IsDisposed)
            {
                _form.Hide();
                _form.Opacity = 1.0;
                // Hidden at full opacity and original bounds, so a later plain Show displays the
                // form normally.
                _form.Bounds = _lastBounds; 
                ToggleWebView(true);
            }
        }

        public async Task ShowFrom(Point source)
        {
            if (_form.IsDisposed) return;
            Rectangle desired = _form.Bounds;
            // Width stays 0 until HideTo has run once; before that the form's current bounds are
            // kept. A hide cut short leaves the form part way, so its saved bounds are used.
            if (_lastBounds.Width > 0)
                desired = _lastBounds;

            // The form starts as a transparent 40 by 40 box at the source point, matching the
            // minimum animated size.
            _form.SetBounds(source.X, source.Y, 40, 40);
            _form.Opacity = 0;
            _form.Show();
            if (await AnimateAsync(source, desired.Location, 0f, 1f, false) && !_form.IsDisposed)
            {
                _form.Bounds = desired;
                _form.Opacity = 1.0;
                ToggleWebView(true);
                _form.Activate();
                _form.BringToFront();
            }
        }

        private int Lerp(int a, int b, float t) => (int)(a + (b - a) * t);
        
        private float Ease(float t) 
        {
            // SmoothStep: the ends ease in and out, and 0.5 maps to 0.5.
            return t * t * (3f - 2f * t); // SmoothStep 수식
        }
    }
}
