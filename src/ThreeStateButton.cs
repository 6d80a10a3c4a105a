/*
 * Tracks which of three frames to show from mouse and Enabled events, and repaints only when the
 * frame changes. Entering, or releasing inside, gives the hover frame. A left press gives the
 * pressed frame. Leaving, or a change of Enabled, gives the normal frame. A disabled button paints
 * the normal frame whatever is stored. Painting stretches the chosen third of ButtonImage over the
 * whole control, then draws Text centred on one line on top of it.
 */
namespace MatInstaller;

/// <summary>
/// A button drawn from one image that holds three frames side by side, each the size of the
/// button: normal, mouse over, pressed.
/// </summary>
public class ThreeStateButton : Control
{
    private const int NormalFrame = 0;
    private const int HoverFrame = 1;
    private const int PressedFrame = 2;

    private int _frame = NormalFrame;

    public ThreeStateButton()
    {
        // UserPaint with double buffering lets OnPaint draw the whole control without flicker.
        // SupportsTransparentBackColor allows a Transparent BackColor.
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    public Image? ButtonImage { get; set; }

    public Color TextColor { get; set; } = Color.Black;

    private void SetFrame(int frame)
    {
        if (_frame == frame)
        {
            return;
        }

        _frame = frame;
        Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        SetFrame(HoverFrame);
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        SetFrame(NormalFrame);
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            SetFrame(PressedFrame);
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        // A release after dragging off the button while pressed lands outside ClientRectangle and
        // returns to the normal frame rather than hover.
        SetFrame(ClientRectangle.Contains(e.Location) ? HoverFrame : NormalFrame);
        base.OnMouseUp(e);
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        SetFrame(NormalFrame);
        base.OnEnabledChanged(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (ButtonImage != null)
        {
            var frame = Enabled ? _frame : NormalFrame;
            // Integer division: a 300-pixel-wide image gives 100-pixel frames, so the hover frame
            // is taken from x = 100 and the pressed frame from x = 200.
            var frameWidth = ButtonImage.Width / 3;
            e.Graphics.DrawImage(ButtonImage, ClientRectangle,
                new Rectangle(frame * frameWidth, 0, frameWidth, ButtonImage.Height), GraphicsUnit.Pixel);
        }

        if (!string.IsNullOrEmpty(Text))
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, TextColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        base.OnPaint(e);
    }
}
