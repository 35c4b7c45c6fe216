using System.ComponentModel; // [Designer] Attribute
using System.Drawing; // Color, Graphics, Rectangle...
using System.Drawing.Drawing2D; // SmoothingMode
using System.Windows.Forms; // Panel, PaintEventArgs

namespace Puppy
{
    /// <summary>
    /// Panel that draws a 1.5px rounded border in BorderColor over its normal background.
    /// </summary>
    public class RoundedPanel : Panel
    {
        /// <summary>
        /// Hidden from designer serialization, so BorderColor and Radius are never written into
        /// designer code and must be set at runtime.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BorderColor { get; set; } = Color.LightGray;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Radius { get; set; } = 15;

        public RoundedPanel()
        {
            this.DoubleBuffered = true;
            // Ten pixels on every side keep docked children off the curved border.
            Padding = new Padding(10);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // 1. 부드러운 곡선을 위한 안티얼라이어싱 설정
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // 2. 테두리 선이 잘리지 않도록 사각형 크기 조정
            Rectangle r = this.ClientRectangle;
            // Without this the right and bottom strokes would fall one pixel outside the client
            // area; a 200x100 panel strokes a 199x99 box.
            r.Width -= 1;
            r.Height -= 1;

            // 3. 둥근 사각형 경로 생성 및 그리기
            using (GraphicsPath path = GetRoundPath(r, Radius))
            using (Pen pen = new Pen(BorderColor, 1.5f))
            {
                e.Graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Radius is used as the size of each corner's arc box, so 15 gives 15x15 corners. AddArc
        /// joins consecutive arcs with straight edges, and the clockwise order from the top-left
        /// makes those joins the four sides.
        /// </summary>
        private GraphicsPath GetRoundPath(Rectangle rect, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(rect.X, rect.Y, radius, radius, 180, 90); // 좌상단
            path.AddArc(rect.Right - radius, rect.Y, radius, radius, 270, 90); // 우상단
            path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90); // 우하단
            path.AddArc(rect.X, rect.Bottom - radius, radius, radius, 90, 90); // 좌하단
            path.CloseFigure();
            return path;
        }
    }

    /// <summary>
    /// Owner-drawn rounded button whose fill follows state in priority order: disabled, pressed,
    /// hovered, normal.
    /// </summary>
    public class ModernButton : Control
    {
        private Color _baseColor;
        private Color _hoverColor;
        private bool _isHovered = false;
        private bool _isPressed = false;
        private int _borderRadius = 12;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContentAlignment TextAlign { get; set; } = ContentAlignment.MiddleCenter;

        public ModernButton(string text, Color color)
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer paints everything in
            // one buffered pass. SupportsTransparentBackColor must be set before BackColor can be
            // Transparent below.
            SetStyle(
                ControlStyles.UserPaint |           // Windows가 그리는게 아닌, 사용자가 그림
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor,
                true);

            this.Text = text; 
            _baseColor = color;
            // Hover is 10% darker than the base colour. Pressed, computed in OnPaint, is 20%
            // darker.
            _hoverColor = ControlPaint.Dark(color, 0.1f);

            this.BackColor = Color.Transparent; // 컨테이너 배경색 영향 제거
            this.ForeColor = Color.White;
            this.Cursor = Cursors.Hand;
            this.Size = new Size(120, 45);
            this.Font = new Font("Segoe UI", 9, FontStyle.Bold);

            // 마우스 이벤트 핸들링
            this.MouseEnter += (s, e) => { _isHovered = true; Invalidate(); }; // 화면이 (리)페인트_WM_PAINT가 발생
            // Clearing the pressed flag here keeps the button from staying drawn as pressed when
            // the mouse is released outside it.
            this.MouseLeave += (s, e) => { _isHovered = false; _isPressed = false; Invalidate(); };
            this.MouseDown += (s, e) => { _isPressed = true; Invalidate(); };
            this.MouseUp += (s, e) => { _isPressed = false; Invalidate(); };
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias; // [테두리 선] 부드러운 선을 위한 렌더링 품질 향상
            g.PixelOffsetMode = PixelOffsetMode.HighQuality; // [픽셀 오프셋] 픽셀 단위 그리기의 정밀도 향상
            
            Rectangle rect = this.ClientRectangle; // 컨트롤의 전체 그리기 가능 영역을 rect에 할당
            rect.Width--; // 컨트롤 그려지는 영역 자체를 조정 / 안티에일리어싱 사용 시 우측 하단 끝 부분에 그라데이션이 있어서 1px 줄임
            rect.Height--; // 보더를 그리지 않을거라, 경계가 사라지지 않는 선으로 다 그린다

            // 상호작용 상태별 색상 결정
            Color renderColor = _baseColor;

            // ForeColor is written only in the disabled and normal branches, so hover and pressed
            // keep the text colour left by the previous paint.
            if (!this.Enabled)
            {
                renderColor = Color.FromArgb(220, 220, 220);
                ForeColor = Color.Gray;
            }
            else if (_isPressed) renderColor = ControlPaint.Dark(_baseColor, 0.2f);
            else if (_isHovered) renderColor = _hoverColor;
            else
            {
                // Color equality also compares name state. Only an unnamed FromArgb(240, 240, 240)
                // base gets DimGray text; a named colour with the same ARGB still gets white.
                ForeColor = _baseColor == Color.FromArgb(240, 240, 240) ? Color.DimGray : Color.White;
            }

            // 둥근 사각형 버튼 본체 그리기
            using (GraphicsPath path = GetRoundPath(rect, _borderRadius))
            using (SolidBrush brush = new SolidBrush(renderColor))
            {
                g.FillPath(brush, path);

                // 텍스트 그리기 (가운데 정렬)
                using (StringFormat sf = new StringFormat())
                {
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Center;
                    sf.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
                    sf.FormatFlags = 0;

                    // Text is inset 4px on each side, so a 119px-wide body leaves 111px for text.
                    Rectangle textRect = new Rectangle(rect.X + 4, rect.Y, rect.Width - 8, rect.Height);

                    using (SolidBrush textBrush = new SolidBrush(this.ForeColor))
                    {
                        g.DrawString(this.Text, this.Font, textBrush, textRect, sf);
                    }
                }
            }
        }

        // 둥근 사각형 그리기
        private GraphicsPath GetRoundPath(Rectangle rect, int radius) // rect를 0,0 위치로 보는게 아니라, 좌상단 위치를 넣어준다
        {
            GraphicsPath path = new GraphicsPath();

            // 시작: 좌상단 -> 시계 방향으로 그리기
            path.AddArc(rect.X, rect.Y, radius, radius, 180, 90); // 좌상단
            path.AddArc(rect.Right - radius, rect.Y, radius, radius, 270, 90); // 우상단
            path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90); // 우하단
            path.AddArc(rect.X, rect.Bottom - radius, radius, radius, 90, 90); // 좌하단

            path.CloseFigure(); // 마지막 선을 첫 번째 점과 연결해서 도형을 완성
            return path;
        }

        /// <summary>
        /// Raises Click only when the control can currently take focus and is enabled; otherwise
        /// the call does nothing.
        /// </summary>
        public void PerformClick()
        {
            if (CanSelect && Enabled)
            {
                OnClick(EventArgs.Empty); // EventArgs.Empty는 "추가 데이터 없는 이벤트"를 의미 (메모리를 새로 할당하지 않고 정적 필드임)
            }
        }
    }

    /// <summary>
    /// Image toggle: each click flips Checked, and the control paints one of two resource bitmaps.
    /// </summary>
    public class AutoImgButton : PictureBox
    {
        private bool _checked;

        public event EventHandler CheckedChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // The event fires only on a real change, so assigning the current value raises
                // nothing.
                if (_checked != value)
                {
                    _checked = value;
                    Invalidate();
                    CheckedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public AutoImgButton()
        {
            // Converts 96-DPI units to device pixels; 30 at 144 DPI gives 45.
            int Dip(int v) => (int)Math.Round(v * (this.DeviceDpi / 96f));
            this.Size = new Size(Dip(30), Dip(30));
            this.Cursor = Cursors.Hand;
            this.BackColor = Color.Transparent;
            this.SizeMode = PictureBoxSizeMode.Zoom;
            this.Click += (s, e) => Checked = !Checked;
        }

        /// <summary>
        /// base.OnPaint is not called, so the Image property is never drawn. Only the bitmap
        /// matching Checked is shown, and nothing when it is null.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // 리소스를 읽을 때마다 새 비트맵이 만들어지므로 그린 뒤 해제한다
            using (Bitmap bmp = Checked ? Resource.auto_enable : Resource.auto_disable)
            {
                if (bmp != null)
                    g.DrawImage(bmp, this.ClientRectangle);
            }
        }
    }
}
