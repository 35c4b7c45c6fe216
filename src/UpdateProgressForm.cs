/*
 * Shows a small borderless, always-on-top download progress box whose layout is given in 96-DPI
 * units and scaled to the screen, centred on a parent form when one is passed. Progress reported
 * from any thread goes through UpdateProgress, which moves the update onto the UI thread. The
 * cancel button signals CTS and then closes the form, so work that watches that token can stop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace Puppy
{
    public class UpdateProgressForm : Form
    {
        /// <summary>
        /// Scales a 96-DPI design size to the current DeviceDpi; at 144 DPI, Dip(200) = round(200 ×
        /// 1.5) = 300.
        /// </summary>
        private int Dip(int v) => (int)Math.Round(v * (this.DeviceDpi / 96.0f));
        private ProgressBar pb;
        private Label lblStatus;
        private Label lblSpeed;
        private Label lblSize;
        private ModernButton btnCancel;
        /// <summary>
        /// Created once per form and never replaced, so after a cancel it stays cancelled.
        /// </summary>
        public CancellationTokenSource CTS = new CancellationTokenSource();

        public UpdateProgressForm(Form parent)
        {
            this.Size = new Size(Dip(200), Dip(200));
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = Color.White;
            this.TopMost = true; // 화면 최상단 유지
            this.ShowInTaskbar = false;
            if (parent != null)
            {
                this.StartPosition = FormStartPosition.Manual;
        
                // 부모 창의 중앙 좌표 계산
                int x = parent.Location.X + (parent.Width - this.Width) / 2;
                // Integer halving centres the box: for a parent 800 wide and a box 200 wide, x =
                // parent X + 300; a smaller parent gives a negative offset.
                int y = parent.Location.Y + (parent.Height - this.Height) / 2;
        
                this.Location = new Point(x, y);
            }
            // Draws a 2-pixel blue frame in place of the removed border; Width - 1 and Height - 1
            // keep the right and bottom edges inside the form.
            this.Paint += (s, e) => { using (var pen = new Pen(Color.FromArgb(74, 144, 226), 2)) e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1); };

            // Leaves a Dip(20) margin on each side; rows below are centred with (Width -
            // innerWidth) / 2.
            int innerWidth = this.Width - Dip(40);

// 1. 제목
            lblStatus = new Label() {
                Text = "업데이트 다운로드", 
                Size = new Size(this.Width - 4, Dip(40)), 
                Location = new Point(2, Dip(20)),
                TextAlign = ContentAlignment.MiddleCenter, 
                Font = new Font("Segoe UI", 9, FontStyle.Bold), 
                BackColor = Color.Transparent
            };

// 2. 프로그레스 바
            this.pb = new ProgressBar() { 
                Size = new Size(innerWidth, Dip(12)), 
                Location = new Point((this.Width - innerWidth) / 2, Dip(70)),
                Style = ProgressBarStyle.Continuous
            };

// 3. 용량 표시
            lblSize = new Label() {
                Text = "0 MB / 0 MB", 
                Size = new Size(innerWidth, Dip(20)), 
                Location = new Point((this.Width - innerWidth) / 2, Dip(85)),
                TextAlign = ContentAlignment.MiddleCenter, 
                ForeColor = Color.DimGray, 
                Font = new Font("Segoe UI", 8.5f), 
                BackColor = Color.Transparent
            };

// 4. 속도 표시
            lblSpeed = new Label() {
                Text = "준비 중... (0%)", 
                Size = new Size(innerWidth, Dip(20)), 
                Location = new Point((this.Width - innerWidth) / 2, Dip(105)),
                TextAlign = ContentAlignment.MiddleCenter, 
                ForeColor = Color.Gray, 
                Font = new Font("Segoe UI", 8f), 
                BackColor = Color.Transparent
            };

// 5. 취소 버튼
            btnCancel = new ModernButton("취소", Color.FromArgb(255, 107, 107)) { 
                Size = new Size(Dip(80), Dip(30)), 
                Location = new Point((Width - Dip(80)) / 2, Dip(145))
            };
            // Cancels before closing, so the token is already signalled when the form goes away.
            btnCancel.Click += (s, e) => { CTS.Cancel(); this.Close(); };

            this.Controls.AddRange(new Control[] { lblStatus, pb, lblSize, lblSpeed, btnCancel });
        }
        public void UpdateProgress(int percent, string speedText, string sizeText)
        {
            if (this.InvokeRequired)
            {
                // Invoke waits until the UI thread has run this method again, where InvokeRequired
                // is then false.
                this.Invoke(new Action(() => UpdateProgress(percent, speedText, sizeText)));
                return;
            }
            // ProgressBar.Value accepts only Minimum to Maximum, 0 to 100 by default, and throws
            // ArgumentOutOfRangeException otherwise.
            pb.Value = percent;
            lblSpeed.Text = speedText;
            lblSize.Text = sizeText; 
        }
    }
}
