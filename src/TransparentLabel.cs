namespace MatInstaller;

/// <summary>
/// A label that lets the form's background show through and draws its text in white, placed by
/// its TextAlign. ForeColor is left alone: the designer sets it to Transparent.
/// </summary>
public class TransparentLabel : Label
{
    protected override void OnPaint(PaintEventArgs e)
    {
        // ContentAlignment: bits 0x111 left, 0x222 centre, 0x444 right; rows top, middle (0x10-0x40), bottom (0x100-0x400)
        var align = (int)TextAlign;
        var flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis |
                    ((align & 0x444) != 0 ? TextFormatFlags.Right :
                        (align & 0x222) != 0 ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left) |
                    (align >= 0x100 ? TextFormatFlags.Bottom :
                        align >= 0x10 ? TextFormatFlags.VerticalCenter : TextFormatFlags.Top);
        TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Color.White, flags);
    }
}
