// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2, the Edge browser control, which needs
// Windows and the Edge runtime. It keeps Source and draws the address as plain text. Compiled
// only for the Mono build.
namespace Microsoft.Web.WebView2.WinForms;

public class WebView2 : Control
{
    private Uri _source;

    public Uri Source
    {
        get => _source;
        set { _source = value; Invalidate(); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        TextRenderer.DrawText(e.Graphics, _source?.ToString() ?? "", Font, ClientRectangle, ForeColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
}
