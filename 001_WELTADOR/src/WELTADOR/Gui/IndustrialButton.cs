/*
 * Draws a rounded button whose look depends on three flags: hover and pressed, which mouse events
 * track, and IsPrimary, which callers set. Each change of a flag calls Invalidate, and OnPaint
 * redraws the whole control from the flags. A primary button gets a vertical gradient, a border
 * and a soft top highlight. A secondary button gets a flat fill and a border that changes colour
 * on hover. Three private helpers build the rounded outlines for filling, outlining and the
 * highlight rounded only at the top.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{

/// <summary>
/// 工业风格按钮控件，支持主次样式、渐变绘制和按下悬停效果
/// </summary>
public class IndustrialButton : Control
{
    private bool _isHovered;
    private bool _isPressed;
    private bool _isPrimary;

    public bool IsPrimary
    {
        get { return _isPrimary; }
        set
        {
            _isPrimary = value;
            // Repaints at once, so a switch between primary and secondary styles shows without
            // waiting for another event.
            Invalidate();
        }
    }

    public IndustrialButton()
    {
        // UserPaint with AllPaintingInWmPaint and double buffering leaves all drawing to OnPaint
        // and avoids flicker. ResizeRedraw repaints the whole control on resize, because the
        // rounded outline depends on Width and Height.
        SetStyle(ControlStyles.UserPaint | 
                 ControlStyles.ResizeRedraw |
                 ControlStyles.AllPaintingInWmPaint | 
                 ControlStyles.OptimizedDoubleBuffer, true);
        
        DoubleBuffered = true;
        Cursor = Cursors.Hand;
        
        Font = new Font("微软雅黑", 13, FontStyle.Bold);
        Size = new Size(100, 44);
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        _isHovered = true;
        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _isHovered = false;
        // Leaving also clears the pressed state, so dragging off a held button does not leave it
        // drawn pressed.
        _isPressed = false;
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        _isPressed = true;
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _isPressed = false;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.PixelOffsetMode = PixelOffsetMode.HighQuality;

        Rectangle rect = new Rectangle(0, 0, Width, Height);
        int radius = 6;

        if (_isPrimary)
        {
            // Pressed and hovered pick the same hover colour, so a primary button has no separate
            // pressed look.
            Color bgColor = _isPressed ? IndustrialColor.Button.PrimaryBgHover :
                           _isHovered ? IndustrialColor.Button.PrimaryBgHover :
                           IndustrialColor.Button.PrimaryBg;

            // The gradient runs top to bottom, from a colour 10 brighter in each channel (capped
            // at 255) to the base colour. For example, base (0, 120, 250) starts at (10, 130,
            // 255).
            using (LinearGradientBrush brush = new LinearGradientBrush(
                new Point(0, 0), new Point(0, Height),
                Color.FromArgb(255, Math.Min(255, bgColor.R + 10), Math.Min(255, bgColor.G + 10), Math.Min(255, bgColor.B + 10)),
                bgColor))
            {
                FillRoundedRectangle(g, brush, rect, radius);
            }

            using (Pen borderPen = new Pen(IndustrialColor.Button.PrimaryBorder, 1))
            {
                DrawRoundedRectangle(g, borderPen, rect, radius);
            }

            // The highlight covers the top third, inset by 2 pixels, and fades from white at alpha
            // 40 to transparent. A 100×44 button gets a 96×14 highlight at (2, 2).
            Rectangle highlightRect = new Rectangle(2, 2, Width - 4, Height / 3);
            using (LinearGradientBrush highlight = new LinearGradientBrush(
                new Point(highlightRect.Left, highlightRect.Top),
                new Point(highlightRect.Left, highlightRect.Bottom),
                Color.FromArgb(40, 255, 255, 255),
                Color.Transparent))
            {
                FillRoundedRectangleTop(g, highlight, highlightRect, radius);
            }

            using (SolidBrush textBrush = new SolidBrush(IndustrialColor.Button.PrimaryText))
            {
                StringFormat sf = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                g.DrawString(Text, Font, textBrush, rect, sf);
            }
        }
        else
        {
            using (SolidBrush bgBrush = new SolidBrush(IndustrialColor.Button.SecondaryBg))
            {
                FillRoundedRectangle(g, bgBrush, rect, radius);
            }

            Color currentBorderColor = _isHovered ? IndustrialColor.Button.SecondaryBorderHover : IndustrialColor.Button.SecondaryBorder;
            using (Pen borderPen = new Pen(currentBorderColor, 1))
            {
                DrawRoundedRectangle(g, borderPen, rect, radius);
            }

            if (_isHovered)
            {
                // On hover, a very faint dark wash is drawn inset by 2 pixels with radius 5, so it
                // stays inside the border's corners.
                Rectangle innerRect = new Rectangle(2, 2, Width - 4, Height - 4);
                using (LinearGradientBrush innerBrush = new LinearGradientBrush(
                    new Point(0, 0), new Point(0, Height),
                    Color.FromArgb(5, 0, 0, 0),
                    Color.Transparent))
                {
                    FillRoundedRectangle(g, innerBrush, innerRect, radius - 1);
                }
            }

            using (SolidBrush textBrush = new SolidBrush(IndustrialColor.Button.SecondaryText))
            {
                StringFormat sf = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                g.DrawString(Text, Font, textBrush, rect, sf);
            }
        }
    }

    private void FillRoundedRectangle(Graphics g, Brush brush, Rectangle rect, int radius)
    {
        using (GraphicsPath path = new GraphicsPath())
        {
            // Four 90-degree arcs run clockwise from the top-left corner, each inside a square of
            // side 2×radius, which is 12×12 for radius 6. AddArc joins consecutive arcs with
            // straight edges, and CloseFigure closes the left side.
            path.AddArc(rect.X, rect.Y, radius * 2, radius * 2, 180, 90);
            path.AddArc(rect.X + rect.Width - radius * 2, rect.Y, radius * 2, radius * 2, 270, 90);
            path.AddArc(rect.X + rect.Width - radius * 2, rect.Y + rect.Height - radius * 2, radius * 2, radius * 2, 0, 90);
            path.AddArc(rect.X, rect.Y + rect.Height - radius * 2, radius * 2, radius * 2, 90, 90);
            path.CloseFigure();
            g.FillPath(brush, path);
        }
    }

    private void DrawRoundedRectangle(Graphics g, Pen pen, Rectangle rect, int radius)
    {
        using (GraphicsPath path = new GraphicsPath())
        {
            path.AddArc(rect.X, rect.Y, radius * 2, radius * 2, 180, 90);
            path.AddArc(rect.X + rect.Width - radius * 2, rect.Y, radius * 2, radius * 2, 270, 90);
            path.AddArc(rect.X + rect.Width - radius * 2, rect.Y + rect.Height - radius * 2, radius * 2, radius * 2, 0, 90);
            path.AddArc(rect.X, rect.Y + rect.Height - radius * 2, radius * 2, radius * 2, 90, 90);
            path.CloseFigure();
            g.DrawPath(pen, path);
        }
    }

    private void FillRoundedRectangleTop(Graphics g, Brush brush, Rectangle rect, int radius)
    {
        using (GraphicsPath path = new GraphicsPath())
        {
            // Only the top corners are rounded. After the top-right arc the path runs straight
            // down the right side, along the bottom, and back up the left side through
            // CloseFigure.
            path.AddArc(rect.X, rect.Y, radius * 2, radius * 2, 180, 90);
            path.AddArc(rect.X + rect.Width - radius * 2, rect.Y, radius * 2, radius * 2, 270, 90);
            path.AddLine(rect.X + rect.Width, rect.Y + radius, rect.X + rect.Width, rect.Bottom);
            path.AddLine(rect.X + rect.Width, rect.Bottom, rect.X, rect.Bottom);
            path.CloseFigure();
            g.FillPath(brush, path);
        }
    }
}
}
