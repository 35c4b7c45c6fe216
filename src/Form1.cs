using System.Configuration;         // App.config의 appSettings
using System.Diagnostics;           // 새 버전 실행, 속도 측정
using System.Net.Http;             // 업데이트 다운로드
using Microsoft.Web.WebView2.WinForms;

namespace Puppy
{
    /// <summary>
    /// 테두리 없는 메인 창: 헤더(로고, 버전, 공지 마키, 자동 스크롤, 업데이트, 숨기기)와 웹뷰를 담은
    /// 둥근 패널. 트레이 아이콘에서 다시 열거나 종료한다.
    /// </summary>
    public class Form1 : Form
    {
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 2;
        private const int TrayBoxSize = 40;         // TrayAnimator가 줄이는 최소 크기(px)
        private const double MB = 1024 * 1024;

        /// <summary>
        /// Converts a 96-DPI value to this form's DPI.
        /// </summary>
        private int Dip(int v) => (int)Math.Round(v * (this.DeviceDpi / 96.0f));

        private Panel header;
        private MarqueeLabel marquee;
        private AutoImgButton btnAuto;
        private PictureBox picUpdate;
        private ModernButton btnHide;
        private RoundedPanel body;
        private WebView2 webView;
        private TrayAnimator animator;
        internal NotifyIcon trayIcon;
        private System.ComponentModel.IContainer components = new System.ComponentModel.Container();

        public Form1(bool wasRunning)
        {
            this.Text = "Puppy " + Program.DisplayVersion;
            this.Icon = Resource.puppy_icon;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new Size(Dip(900), Dip(600));
            this.BackColor = Color.White;
            int w = this.ClientSize.Width;

// 1. 헤더: 누르고 끌면 창 이동
            header = new Panel() { Dock = DockStyle.Top, Height = Dip(60), BackColor = Color.FromArgb(74, 144, 226) };
            header.DoubleBuffered(true);
            header.MouseDown += (s, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                header.Capture = false;
                NativeMethods.PostMessage(this.Handle, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
            };

            var logo = new PictureBox() {
                Image = Resource.puppy_logo,
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(Dip(40), Dip(40)),
                Location = new Point(Dip(10), Dip(10))
            };

            var lblVersion = new Label() {
                Text = Program.DisplayVersion,
                AutoSize = true,
                Location = new Point(Dip(58), Dip(21)),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9, FontStyle.Bold)
            };

// 2. 공지 마키 (App.config의 Notice)
            marquee = new MarqueeLabel() {
                Text = ConfigurationManager.AppSettings["Notice"],
                Location = new Point(Dip(160), Dip(18)),
                Size = new Size(w - Dip(160) - Dip(180), Dip(24)),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9.75f)
            };

// 3. 자동 스크롤 / 업데이트 / 숨기기
            btnAuto = new AutoImgButton() { Location = new Point(w - Dip(165), Dip(15)) };
            btnAuto.Checked = true; // 처음에는 자동 스크롤 켜짐
            btnAuto.CheckedChanged += (s, e) =>
            {
                marquee.SetMarqueeAuto(btnAuto.Checked);
                NotificationForm.ShowNotificationFormAtMousePositionTracer(btnAuto.Checked ? "자동 스크롤 켜짐" : "자동 스크롤 꺼짐");
            };

            picUpdate = new PictureBox() {
                Image = Resource.update,
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(Dip(30), Dip(30)),
                Location = new Point(w - Dip(128), Dip(15)),
                Cursor = Cursors.Hand
            };
            picUpdate.Click += PicUpdate_Click;

            btnHide = new ModernButton("숨기기", Color.FromArgb(255, 107, 107)) {
                Size = new Size(Dip(80), Dip(30)),
                Location = new Point(w - Dip(90), Dip(15))
            };
            btnHide.Click += async (s, e) => await HideToTray();

            header.Controls.AddRange(new Control[] { logo, lblVersion, marquee, btnAuto, picUpdate, btnHide });

// 4. 웹뷰를 담은 둥근 패널 (TrayAnimator가 폼의 Panel 안에서 WebView2를 찾는다)
            body = new RoundedPanel() { Dock = DockStyle.Fill, BackColor = Color.White };
            webView = new WebView2() { Dock = DockStyle.Fill, Source = new Uri(ConfigurationManager.AppSettings["HomeUrl"]) };
            body.Controls.Add(webView);

            // Fill 패널을 먼저 넣어야 Top 헤더가 먼저 도킹된다
            this.Controls.Add(body);
            this.Controls.Add(header);

            marquee.SetMarqueeAuto(btnAuto.Checked);

// 5. 트레이 아이콘: 열기 / 종료
            animator = new TrayAnimator(this);
            var menu = new ContextMenuStrip(components);
            menu.Items.Add("열기", null, async (s, e) => await ShowFromTray());
            menu.Items.Add("종료", null, (s, e) => { trayIcon.Visible = false; Application.Exit(); });
            trayIcon = new NotifyIcon(components) { Icon = Resource.puppy_icon, Text = "Puppy", ContextMenuStrip = menu, Visible = true };
            trayIcon.MouseClick += async (s, e) => { if (e.Button == MouseButtons.Left) await ShowFromTray(); };

            // 이전 실행본을 종료하고 시작했으면 알림
            this.Shown += (s, e) =>
            {
                if (wasRunning)
                    NotificationForm.ShowNotification("이전에 실행 중이던 Puppy를 종료하고 새로 시작했습니다.", this.Location);
            };
        }

        protected override void Dispose(bool disposing)
        {
            // 창과 함께 트레이 아이콘과 메뉴도 정리
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 주 모니터 작업 영역의 우하단 모서리에서 TrayAnimator의 최소 크기만큼 뺀 점.
        /// </summary>
        private Point TrayPoint()
        {
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            return new Point(wa.Right - TrayBoxSize, wa.Bottom - TrayBoxSize);
        }

        internal async Task HideToTray()
        {
            await animator.HideTo(TrayPoint());

            // 알림 창 전체가 화면 안에 들도록, 실제 크기를 먼저 구해 트레이 바로 왼쪽에 띄운다
            string message = "Puppy는 트레이에서 계속 실행 중입니다.";
            Size popup;
            using (var probe = new NotificationForm(message))
            {
                _ = probe.Handle; // 핸들 생성 시 글자 크기에 맞춰 크기가 정해진다
                popup = probe.Size;
            }
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            Point tray = TrayPoint();
            NotificationForm.ShowNotificationAtPoint(message, new Point(
                Math.Max(wa.Left, tray.X - popup.Width),
                Math.Max(wa.Top, wa.Bottom - popup.Height)));
        }

        internal async Task ShowFromTray()
        {
            if (!this.Visible)
                await animator.ShowFrom(TrayPoint());
        }

        private async void PicUpdate_Click(object sender, EventArgs e)
        {
            var progress = new UpdateProgressForm(this);
            progress.Show();
            string exePath = Application.ExecutablePath;
            // 새 버전의 런처가 이 프로세스를 종료하고 알림을 띄운다
            if (await DownloadUpdate(ConfigurationManager.AppSettings["UpdateUrl"], exePath, progress))
                Process.Start(exePath);
        }

        /// <summary>
        /// Streams url into exePath + ".new", reporting each chunk, then renames exePath to
        /// exePath + ".old" and puts the download in its place. On cancel or failure the partial
        /// file is deleted, exePath is left as it was, the reason is shown at the mouse and false
        /// is returned.
        /// </summary>
        internal async Task<bool> DownloadUpdate(string url, string exePath, UpdateProgressForm progress)
        {
            string newPath = exePath + ".new";
            CancellationToken token = progress.CTS.Token;
            try
            {
                using (var http = new HttpClient())
                using (var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? 0;
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(newPath))
                    {
                        var buffer = new byte[81920];
                        var watch = Stopwatch.StartNew();
                        long done = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            done += read;
                            int percent = total > 0 ? (int)(done * 100 / total) : 0;
                            double speed = done / MB / Math.Max(0.001, watch.Elapsed.TotalSeconds);
                            progress.UpdateProgress(percent, $"{speed:0.##} MB/s ({percent}%)", $"{done / MB:0.##} MB / {total / MB:0.##} MB");
                        }
                    }
                }
                token.ThrowIfCancellationRequested();

                // 실행 중인 exe는 지울 수 없지만 이름은 바꿀 수 있다
                File.Delete(exePath + ".old");
                File.Move(exePath, exePath + ".old");
                File.Move(newPath, exePath);
                progress.Close();
                return true;
            }
            catch (Exception ex)
            {
                File.Delete(newPath);
                progress.Close(); // 취소 버튼으로 이미 닫혔으면 아무 일도 없다
                NotificationForm.ShowNotificationFormAtMousePosition(token.IsCancellationRequested
                    ? "업데이트가 취소되었습니다."
                    : "업데이트 실패: " + ex.Message);
                return false;
            }
        }
    }
}
