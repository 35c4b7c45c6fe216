/*
 * Draws a single line of text that, when enabled, scrolls left in a loop driven by a 10 ms
 * WinForms timer. Setting Text flattens the string to one line, restarts the scroll and marks the
 * width for remeasuring. EnsureTextMetrics measures lazily and caches _textWidthPx, which the
 * timer, OnPaint and SetMarqueeAuto all read. Each tick advances _offsetPx by the real elapsed
 * time, and OnPaint draws two copies one loop width apart so the wrap looks continuous. When the
 * marquee is off, the text is drawn once, left aligned.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Puppy
{
    public class MarqueeLabel : Control
    {
        /// <summary>
        /// Drives the scrolling; SetMarquee starts it and stops it.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer;

        private float _offsetPx = 0f;      // 이동량(px)
        private int _textWidthPx = 0;      // 텍스트 폭(px)
        private int _pauseCounter = 0;     // 정지 카운터
        private bool _marqueeEnabled = false;
        /// <summary>
        /// Time of the previous tick; movement uses real elapsed time, so uneven tick spacing does
        /// not change the speed.
        /// </summary>
        private DateTime _lastTick = DateTime.Now;
        private string _rawText = "";
        private int _gapPx = 40;                 // 텍스트 사이 간격(px)
        private float _speedPxPerTick = 1.25f;   // (보존용) 기존 변수 유지
        private int _pauseTicksAtEnd = 20;       // 한 바퀴 돌고 멈출 틱

        // 타이머 간격(10ms)에서 60*speed px/sec 이동하도록 설정 (60 = 100%)
        private float _speedUnit = 60.0f;

        /// <summary>
        /// Set whenever text, font, size or gap changes; EnsureTextMetrics clears it after
        /// measuring.
        /// </summary>
        private bool _needRecalc = true;

        public MarqueeLabel()
        {
            // UserPaint with OptimizedDoubleBuffer lets OnPaint redraw the moving text on every
            // tick without flicker, and ResizeRedraw repaints after a resize.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor,
                true);

            BackColor = SystemColors.Control;

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 10;
            _timer.Tick += (_, __) =>
            {
                // _lastTick is not updated on this early return, which is why SetMarquee resets it
                // before starting.
                if (!_marqueeEnabled || string.IsNullOrEmpty(_rawText))
                    return;

                // The clock advances before the pause check, so after a pause the next move covers
                // only one tick's elapsed time, not the whole pause.
                DateTime currentTime = DateTime.Now;
                double deltaTime = (currentTime - _lastTick).TotalSeconds;
                _lastTick = currentTime;

                // 끝에서 정지 대기 처리
                if (_pauseCounter > 0)
                {
                    _pauseCounter--;
                    return;
                }

                // 실측 deltaTime 기반 이동량 계산
                float movePx = (float)(_speedUnit * deltaTime);
                // At speed 1 (60 px/s), a 16 ms gap between ticks moves 0.96 px; fractions build
                // up in the float and are rounded only when painting.
                _offsetPx += movePx;

                float loopWidth = _textWidthPx + _gapPx;
                if (loopWidth <= 0f) loopWidth = 1f;

                // Example: text 200 px wide with a 40 px gap gives loopWidth 240; when the offset
                // reaches 240, the second copy sits exactly where the first began, so snapping
                // back to 0 is invisible, and the scroll then holds for _pauseTicksAtEnd ticks.
                if (_offsetPx >= loopWidth)
                {
                    _offsetPx = 0f;
                    _pauseCounter = _pauseTicksAtEnd;
                }

                Invalidate();
            };
        }

        // 원본 텍스트(한 줄)
        public override string Text
        {
            get => _rawText;
            set
            {
                // Null becomes empty, so _rawText is never null.
                if (value == null) value = "";
                // 멀티라인 흡수 + 트림
                value = value.Replace("\r", "").Replace("\n", " ").Trim();

                // Setting the same text keeps the current scroll position; new text restarts from
                // the left and cancels any pause.
                if (_rawText != value)
                {
                    _rawText = value;
                    _needRecalc = true;
                    _offsetPx = 0f;
                    _pauseCounter = 0;
                    Invalidate();
                }
            }
        }

        // 폭 초과시 자동 마키 설정
        public void SetMarqueeAuto(bool enableAutoByWidth)
        {
            if (!enableAutoByWidth)
            {
                // 사용하지 않음: 자동 경계 판단 안 함
                SetMarquee(false);
                return;
            }

            EnsureTextMetrics();
            // Example: Width 300 gives a safe width of 250, so text measured at 260 px scrolls and
            // text at 240 px stays still.
            bool shouldMarquee = _textWidthPx > GetSafeWidth();
            SetMarquee(shouldMarquee);
        }

        // 마키 on/off
        public void SetMarquee(bool enable)
        {
            _marqueeEnabled = enable;

            if (_marqueeEnabled)
            {
                // Reset so the first tick measures from now, not from the last tick before the
                // marquee was stopped.
                _lastTick = DateTime.Now;
                EnsureTextMetrics();
                if (!_timer.Enabled)
                    _timer.Start();
            }
            else
            {
                if (_timer.Enabled)
                    _timer.Stop();
                // Turning the marquee off returns at once to the still, left-aligned layout.
                _offsetPx = 0f;
                _pauseCounter = 0;
                Invalidate();
            }
        }

        // 속도 (1: 100%, 0: 0%)
        public void SetSpeed(float speed)
        {
            // 1(100%)이면 60px/sec, 0(0%)이면 정지
            _speedUnit = 60.0f * speed;
        }

        public void SetGap(int gapPx)
        {
            // The gap is at least 10 px; it is part of the loop width, so a change also requests a
            // remeasure and a repaint.
            _gapPx = Math.Max(10, gapPx);
            _needRecalc = true;
            Invalidate();
        }

        public void SetPauseTicks(int ticks)
        {
            // Negative values become 0, which means no hold at the wrap point.
            _pauseTicksAtEnd = Math.Max(0, ticks);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Copies the parent's BackColor when attached; OnPaintBackground fills with it, so the
            // label blends into its container.
            if (Parent != null) BackColor = Parent.BackColor;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Height is passed to MeasureText, so a resize triggers a remeasure.
            _needRecalc = true;
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            _needRecalc = true;
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // A solid fill with BackColor replaces the base background painting.
            using (var b = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(b, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // 기존 DrawText(Graphics) 오버로드 → SetTextRenderingHint 으로 대체
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            var text = _rawText ?? "";
            if (text.Length == 0) return;

            // 폭 측정 보장(변경 시에만 1회)
            EnsureTextMetrics();

            // 그리는 영역에서 좌우 약간의 여유
            var rect = ClientRectangle;
            // Leaves a 2 px margin on each side.
            rect.Inflate(-2, 0);

            if (!_marqueeEnabled)
            {
                // 좌측 정렬 + 세로 가운데 + 줄바꿈 없음 (문자열은 이미 한 줄화됨)
                TextRenderer.DrawText(
                    e.Graphics,
                    text,
                    Font,
                    rect,
                    ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
                return;
            }

            // 마키: 2개 문자열 오프셋으로 자연스럽게 루프
            // 왼쪽 시작 위치 = rect.Left - offset
            int x0 = rect.Left - (int)Math.Round(_offsetPx);
            int x1 = x0 + _textWidthPx + _gapPx;

            DrawOne(e.Graphics, text, rect, x0);
            DrawOne(e.Graphics, text, rect, x1);
        }

        private void DrawOne(Graphics g, string t, Rectangle rect, int x)
        {
            // The rectangle spans the client width plus one loop width, so the whole string fits
            // from its start position; anything past the control falls outside the paint area.
            var r = new Rectangle(x, rect.Top, rect.Width + _textWidthPx + _gapPx, rect.Height);
            TextRenderer.DrawText(
                g,
                t,
                Font,
                r,
                ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
        }

        private void EnsureTextMetrics()
        {
            if (!_needRecalc) return;
            // The flag is cleared before measuring; later text, font, size or gap changes set it
            // again.
            _needRecalc = false;

            // A width of int.MaxValue together with SingleLine gives the full, unwrapped width.
            var size = TextRenderer.MeasureText(
                _rawText,
                Font,
                new Size(int.MaxValue, Height),
                TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);

            // At least 1, so empty text never yields a zero width.
            _textWidthPx = Math.Max(1, size.Width);
        }

        private int GetSafeWidth()
        {
            // Reserves 50 px; a control 40 px wide falls to the 10 px floor.
            return Math.Max(10, Width - 50); // 좌우 여유 패딩
        }
    }
}
