using System.Drawing;               // 색상 및 도형, 폰트
using System.Runtime.InteropServices; // Win32 API

namespace Puppy
{
    /// <summary>
    /// Borderless, rounded, always-on-top popup that does not take focus. It shows one message,
    /// waits, fades out and closes. Each popup runs on its own thread.
    /// </summary>
    public class NotificationForm : Form
    {
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WS_EX_TOPMOST = 0x00000008;

        private System.Windows.Forms.Timer mousePositionTimer;
        /// <summary>
        /// Shared by all popup threads; read and written only under _lockObj.
        /// </summary>
        private static NotificationForm _currentForm = null;
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Incremented for every request; only the request holding the latest number may show its
        /// form.
        /// </summary>
        private static int _currentSequence = 0;

        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int X,
            int Y,
            int cx,
            int cy,
            uint uFlags);

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= WS_EX_TOOLWINDOW;    // 태스크바/Alt+Tab 숨김
                cp.ExStyle |= WS_EX_NOACTIVATE;    // 포커스 빼앗기 방지
                cp.ExStyle |= WS_EX_TOPMOST;       // TopMost 1차 설정
                // WS_EX_COMPOSITED double-buffers the window together with its child label.
                cp.ExStyle |= 0x02000000;  // WS_EX_COMPOSITED
                return cp;
            }
        }

        private string _message = "";
        private int _cornerRadius = 40; // 원하는 모서리 둥근 정도 (기본 40)

        public NotificationForm(string message)
        {
            InitializeComponent();

            _message = message;
            labelMessage.Text = _message;
            labelMessage.AutoSize = false; // 레이아웃이 정한 여백 포함 크기를 유지
            labelMessage.BackColor = System.Drawing.Color.Transparent;
            labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // TopMost를 다른 창(특히 풀스크린) 위로 확보하기 위해 타이머로 반복 재설정
            this.TopMost = true;

            // Every 30ms the window is raised back to the top of the topmost band. The flags leave
            // its position, size and focus unchanged.
            var forceTopTimer = new System.Windows.Forms.Timer { Interval = 30 };
            forceTopTimer.Tick += (s, e) =>
            {
                if (!this.IsDisposed && this.Visible && this.IsHandleCreated)
                    SetWindowPos(this.Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
            };
            this.Load += (s, e) => forceTopTimer.Start();
            // Stopped and disposed with the form so the timer no longer touches the handle.
            this.FormClosed += (s, e) => { forceTopTimer.Stop(); forceTopTimer.Dispose(); };

            // 크기 변동 및 DPI 변경 시 재계산
            this.Resize += (s, e) => CenterLabel();
            // Passes the new DPI explicitly so the layout uses the target monitor's scale.
            this.DpiChanged += (s, e) => ApplyLayoutForCurrentDpiAndScreen(_message, e.DeviceDpiNew);

            // mousePositionTimer는 마우스 추적 형태 띄울 때 사용
            mousePositionTimer = new System.Windows.Forms.Timer();
            mousePositionTimer.Interval = 100;
            mousePositionTimer.Tick += MousePositionTimer_Tick;

            // 표시되면서 서서히 페이드아웃
            this.Load += NotificationForm_Load;
        }

        // 이전 인스턴스를 닫는 메서드
        private static void ClosePreviousInstance()
        {
            // Runs on whichever thread requested the new popup. When the old form has a handle,
            // closing is posted to its own thread with BeginInvoke.
            lock (_lockObj)
            {
                if (_currentForm != null)
                {
                    var formToClose = _currentForm;
                    try
                    {
                        if (!formToClose.IsDisposed)
                        {
                            // 핸들 생성 여부에 따라 닫기 방식 결정
                            if (formToClose.IsHandleCreated)
                            {
                                formToClose.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (formToClose != null && !formToClose.IsDisposed)
                                        {
                                            formToClose.Close();
                                            formToClose.Dispose();
                                        }
                                    }
                                    catch { }
                                }));
                            }
                            else
                            {
                                // Without a handle there is nothing to post to, so the form is
                                // only disposed.
                                formToClose.Dispose();
                            }
                        }
                    }
                    catch { }
                    // Cleared even if closing failed, so the new request can register its own
                    // form.
                    _currentForm = null;
                }
            }
        }

        // 창이 실제로 표시된 후 마지막으로 위치/크기 보정
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Final layout pass, after the window is on screen on its final monitor.
            ApplyLayoutForCurrentDpiAndScreen(_message);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Skipped for an empty message.
            if (!string.IsNullOrEmpty(_message))
            {
                ApplyLayoutForCurrentDpiAndScreen(_message);
            }
        }

        /// <summary>
        /// Sizes the label and window from the measured text and DPI. At 144 DPI (scale 1.5), text
        /// measuring 300x40 gives a 375x85 label and a 450x160 client area.
        /// </summary>
        private void ApplyLayoutForCurrentDpiAndScreen(string message, int? overrideDpi = null)
        {
            if (this.IsDisposed) return;

            var screen = Screen.FromControl(this);
            var wa = screen.WorkingArea;

            // Clamped to at least 1 so the scale is never 0.
            int dpi = Math.Max(1, overrideDpi ?? this.DeviceDpi); // 현재 창 DPI
            float scale = dpi / 96f;

            // DPI 스케일링 큰 폰트 우리는 무조건 17px
            var oldFont = labelMessage.Font;
            labelMessage.Font = new Font(oldFont.FontFamily, 17f, oldFont.Style);
            oldFont.Dispose(); // 이전 폰트의 GDI 핸들 해제

            // 물리 px 변환
            int S(int px) => (int)Math.Round(px * scale);

            // 텍스트 최대 크기 제한
            int maxLabelWidth = Math.Max(100, wa.Width - S(100));
            // Text wraps at the working-area width minus 100 scaled px, with a floor of 100px; a
            // 1920px area at scale 1.5 gives 1770.
            int maxLabelHeight = Math.Max(50, wa.Height - S(100));

            labelMessage.MaximumSize = new Size(maxLabelWidth, maxLabelHeight);

            var bounds = TextRenderer.MeasureText(
                message,
                labelMessage.Font,
                new Size(labelMessage.MaximumSize.Width, 0),
                TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);

            // 좌우, 위아래 여백 추가
            labelMessage.Size = new Size(
                bounds.Width + S(50),
                bounds.Height + S(30));

            this.ClientSize = new Size(
                labelMessage.Width + S(50),
                labelMessage.Height + S(50));

            // 둥근 모서리 반경 DPI 스케일 적용
            _cornerRadius = S(40);
            // Centred before the region is built; the region uses the final Width and Height.
            CenterLabel();
            UpdateRoundedRegion();
        }

        private void CenterLabel()
        {
            if (this.IsDisposed) return;
            // Integer division, so an odd spare pixel goes to the right or bottom.
            labelMessage.Left = (this.ClientSize.Width - labelMessage.Width) / 2;
            labelMessage.Top = (this.ClientSize.Height - labelMessage.Height) / 2;
        }

        // 둥근 사각형 리전 만들기
        private void UpdateRoundedRegion()
        {
            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                // r is the size of each corner's arc box, at least 4. The path uses the window
                // size, which equals the client size on this borderless form.
                int r = Math.Max(4, _cornerRadius);
                // 좌상
                path.AddArc(0, 0, r, r, 180, 90);
                // 우상
                path.AddArc(this.Width - r, 0, r, r, 270, 90);
                // 우하
                path.AddArc(this.Width - r, this.Height - r, r, r, 0, 90);
                // 좌하
                path.AddArc(0, this.Height - r, r, r, 90, 90);

                path.CloseFigure();
                // The old region is disposed before it is replaced.
                this.Region?.Dispose();
                this.Region = new Region(path);
            }
        }

        // 'Visible'(화면에 표시)
        private async void NotificationForm_Load(object sender, EventArgs e)
        {
            try
            {
                CenterLabel();
                await Task.Delay(1500);                 // 지연시간 조정
                // After the 1.5s wait, opacity drops 0.05 every 30ms. Closing at the end ends
                // Application.Run on this form's thread.
                while (this.Opacity > 0)
                {
                    // Stops if another request disposed the form during an await.
                    if (this.IsDisposed) break;
                    this.Opacity -= 0.05;
                    await Task.Delay(30);
                }
                this.Close();
            }
            catch
            {
                // Any failure during the fade still closes the popup.
                this.Close();
            }
        }

        private void MousePositionTimer_Tick(object sender, EventArgs e)
        {
            System.Drawing.Point currentMousePosition = Cursor.Position; // 현재 마우스 커서(이전 커서가 아닌) 위치를 가져와서
            // Follows the cursor 10px right and down, with no flip or clamp at screen edges.
            this.Location = new Point(currentMousePosition.X + 10, currentMousePosition.Y + 10); // 커서 위치에서 10픽셀 떨어진 곳으로 알림창 위치 갱신
        }

        public void StartMouseTracking()
        {
            mousePositionTimer?.Start();
        }

        public void StopMouseTracking()
        {
            mousePositionTimer?.Stop();
        }

        // 백그라운드 스레드에서 실행 (유기적 리소스 관리 핵심 로직)
        private static void RunNotificationThread(string message, Action<NotificationForm> setupAction)
        {
            // The number is taken before the old popup is closed, so an earlier request that is
            // still starting will see it is outdated.
            int mySequence = Interlocked.Increment(ref _currentSequence);

            ClosePreviousInstance();

            Thread notificationThread = new Thread(() =>
            {
                // Quits before building a form if a newer request arrived first.
                if (mySequence != Volatile.Read(ref _currentSequence)) return;

                using (var form = new NotificationForm(message))
                {
                    // Runs before the window is shown, so the position and handlers set here apply
                    // from the first display.
                    setupAction(form);
                    // 등록 전에 핸들을 만들어, 다른 스레드가 닫을 때 늘 이 스레드로 보내게 한다
                    _ = form.Handle;

                    bool shouldRun = false;
                    lock (_lockObj)
                    {
                        // Checked again under the lock, because a newer request may have arrived
                        // while the form was being built.
                        if (mySequence == Volatile.Read(ref _currentSequence))
                        {
                            if (_currentForm != null)
                            {
                                try { _currentForm.Close(); _currentForm.Dispose(); } catch { }
                            }
                            _currentForm = form;
                            shouldRun = true;
                        }
                    }

                    // An outdated request leaves, and the using block disposes its form without
                    // showing it.
                    if (!shouldRun) return;

                    // MessagePump 시작: OnShown이 여기서 발생
                    Application.Run(form);

                    lock (_lockObj)
                    {
                        // A newer request may already have registered its own form; clear the
                        // field only if it still holds this one.
                        if (_currentForm == form) _currentForm = null;
                    }
                }
            });

            // Windows Forms windows need an STA thread. As a background thread, it does not keep
            // the process alive once the foreground threads end.
            notificationThread.SetApartmentState(ApartmentState.STA);
            notificationThread.IsBackground = true;
            notificationThread.Start();
        }

        // 호출 위치의 컨트롤 위치에 팝업 창을 띄우는 함수 (Form1 등에서 사용)
        public static void ShowNotification(string message, System.Drawing.Point callerLocation)
        {
            // callerLocation only picks the monitor. The popup is centred on that monitor's full
            // bounds assuming a 400x100 size; a 1920x1080 monitor at the origin gives (760, 490).
            RunNotificationThread(message, (form) => {
                form.StartPosition = FormStartPosition.Manual;

                // 호출한 컨트롤의 스크린 좌표를 기준으로 화면 중앙 계산
                // 다중 모니터 지원을 위해 해당 좌표가 포함된 스크린 찾기
                var screen = Screen.FromPoint(callerLocation);

                // 위치 계산: 해당 모니터의 Bounds(전체 영역) 내에서 중앙 정렬
                // 현재 size 400x100 유지 중
                form.Location = new Point(
                    screen.Bounds.Left + (screen.Bounds.Width - 400) / 2,
                    screen.Bounds.Top + (screen.Bounds.Height - 100) / 2
                );
            });
        }

        // 특정 화면 좌표(스크린 좌표)에 팝업 창을 띄우는 함수
        public static void ShowNotificationAtPoint(string message, System.Drawing.Point displayLocation)
        {
            RunNotificationThread(message, (form) => {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = displayLocation;
            });
        }

        // 마우스 커서 위치에 팝업 창을 띄우는 함수
        public static void ShowNotificationFormAtMousePosition(string message)
        {
            RunNotificationThread(message, (form) => {
                form.StartPosition = FormStartPosition.Manual;

                Point cursorPos = Cursor.Position;                          // 스크린 좌표(x,y)
                Rectangle wa = Screen.FromPoint(cursorPos).WorkingArea;     // 해당 모니터의 "작업 영역(=WorkingArea)" 가져오기

                // 레이아웃 계산이 완료된 실제 폭/높이 사용 (창이 없을 때는 기본값 사용)
                _ = form.Handle; // 핸들을 만들 때(OnHandleCreated) 글자에 맞춰 크기가 정해진다
                int formWidth = form.Width > 0 ? form.Width : 300;
                int formHeight = form.Height > 0 ? form.Height : 120;

                // 우측/하단이 잘리면 커서 왼쪽/위쪽으로 뒤집기
                int positionX = cursorPos.X + 10;
                int positionY = cursorPos.Y + 10;

                // Flips to the other side of the cursor when the popup would pass the right or
                // bottom edge: cursor x 1900, width 300 and Right 1920 give x 1590.
                if (positionX + formWidth > wa.Right) positionX = cursorPos.X - formWidth - 10;
                if (positionY + formHeight > wa.Bottom) positionY = cursorPos.Y - formHeight - 10;

                // Then clamped so the popup never starts left of or above the working area.
                positionX = Math.Max(wa.Left, positionX);
                positionY = Math.Max(wa.Top, positionY);

                form.Location = new Point(positionX, positionY);
            });
        }

        /// <summary>
        /// 마우스 커서를 따라 움직이는 팝업 창을 띄우는 함수
        /// </summary>
        /// <param name="message">팝업창 내부에 표시될 텍스트 메시지</param>
        public static void ShowNotificationFormAtMousePositionTracer(string message)
        {
            // Popup that follows the cursor: tracking starts on Load and stops on FormClosed.
            RunNotificationThread(message, (form) => {
                form.StartPosition = FormStartPosition.Manual; // 폼 위치 직접 제어 모드 : OS 기본 창 관리 서비스 사용 안 함

                // 폼 실행 시: 타이머 시작
                form.Load += (s, e) => { form.StartMouseTracking(); };

                // 폼 닫힐 때 : 타이머 정지 (윈도 프로시저 종료)
                form.FormClosed += (s, e) => { form.StopMouseTracking(); };
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelMessage;
        private void InitializeComponent()
        {
            labelMessage = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // labelMessage
            // 
            labelMessage.AutoSize = true;
            labelMessage.Font = new System.Drawing.Font("Malgun Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            labelMessage.Location = new System.Drawing.Point(78, 41);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new System.Drawing.Size(46, 17);
            labelMessage.TabIndex = 0;
            labelMessage.Text = "label1";
            labelMessage.Resize += (s, e) => CenterLabel();
            // 
            // NotificationForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.CadetBlue;
            ClientSize = new System.Drawing.Size(200, 100);
            Controls.Add(this.labelMessage);
            ForeColor = System.Drawing.Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Name = "NotificationForm";
            Opacity = 0.9D;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "NotificationForm";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
