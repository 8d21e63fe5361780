/*
 * Animates coloured particles around a point just above the control's centre and draws a logo
 * image over them. A 12 ms timer moves each particle, recomputes its fading and pulsing colour,
 * and replaces it when it expires or strays too far from or too close to the centre; then it
 * requests a repaint. OnPaint draws dots, rings and stars from that state, then the logo. Each
 * size change rebuilds the particle set, and Dispose stops the timer and releases the image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{

/// <summary>
/// 登录页背景粒子绘制控件，使用圆点/圆环/星形粒子动画及中心 Logo 渲染登录页背景
/// </summary>
public class ParticlePanel : UserControl
{
    private static readonly Color[] ParticleColors = IndustrialColor.Particle.Colors;

    private class Particle
    {
        public float X, Y;
        public float VX, VY;
        public float Size;
        public ParticleType Type;
        public Color Color;
        public Color CurrentColor;
        public int OriginalAlpha;
        public int Life;
        public int MaxLife;
        public float Angle;
        public float RotationSpeed;
        public float PulsePhase;
    }

    private enum ParticleType
    {
        Dot,
        Ring,
        Star
    }

    private Timer _animationTimer;
    private List<Particle> _particles = new List<Particle>();
    private Random _random = new Random();
    /// <summary>
    /// Once the control has a non-zero size the list holds 80 particles; expired ones are replaced
    /// in place, not removed.
    /// </summary>
    private int _particleCount = 80;
    private int _spreadRadius = 220;
    private Point _centerPoint;
    private Image _logoImage;
    private bool _logoLoaded = false;

    public ParticlePanel()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | 
                 ControlStyles.SupportsTransparentBackColor | 
                 ControlStyles.AllPaintingInWmPaint | 
                 ControlStyles.OptimizedDoubleBuffer, true);
        DoubleBuffered = true;
        BackColor = Color.Transparent;

        _animationTimer = new Timer();
        // A Windows Forms timer ticks on the UI thread, so updating and painting never overlap.
        _animationTimer.Interval = 12;
        _animationTimer.Tick += AnimationTimer_Tick;
        _animationTimer.Start();

        LoadLogo();
        InitializeParticles();
    }

    private void LoadLogo()
    {
        try
        {
            string logoPath = System.IO.Path.Combine(
                InitCommonVars.ImageDirectory, "u_logo.png");
            // When the logo is missing or fails to load, _logoLoaded stays false; the panel
            // animates without it and uses a smaller exclusion radius at the centre.
            if (System.IO.File.Exists(logoPath))
            {
                _logoImage = Image.FromFile(logoPath);
                _logoLoaded = true;
            }
        }
        catch { }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // The centre sits 30 pixels above the middle, near the logo, which is drawn 20 pixels
        // above the middle.
        _centerPoint = new Point(Width / 2, Height / 2 - 30);
        InitializeParticles();
    }

    private void InitializeParticles()
    {
        _particles.Clear();
        
        // A zero-sized control gets no particles until a later resize.
        if (Width == 0 || Height == 0)
            return;
            
        _centerPoint = new Point(Width / 2, Height / 2 - 30);

        for (int i = 0; i < _particleCount; i++)
        {
            _particles.Add(CreateParticle());
        }
    }

    private Particle CreateParticle()
    {
        double angle = _random.NextDouble() * Math.PI * 2;
        double distance = _random.NextDouble() * _spreadRadius;
        float x = _centerPoint.X + (float)(Math.Cos(angle) * distance);
        float y = _centerPoint.Y + (float)(Math.Sin(angle) * distance);

        // Type odds out of 10: 0–4 dot (50%), 5–7 ring (30%), 8–9 star (20%).
        int typeRandom = _random.Next(10);
        ParticleType type;
        if (typeRandom < 5)
            type = ParticleType.Dot;
        else if (typeRandom < 8)
            type = ParticleType.Ring;
        else
            type = ParticleType.Star;

        float size;
        switch (type)
        {
            case ParticleType.Dot:
                size = 2 + (float)(_random.NextDouble() * 10);
                break;
            case ParticleType.Ring:
                size = 5 + (float)(_random.NextDouble() * 15);
                break;
            default:
                size = 3 + (float)(_random.NextDouble() * 8);
                break;
        }

        // Larger particles are fainter: alpha is 140 minus 6 per unit of size, with a floor of 30,
        // so size 5 gives 110 and size 20 gives 30.
        int alpha = Math.Max(30, (int)(140 - size * 6));
        Color baseColor = ParticleColors[_random.Next(ParticleColors.Length)];
        Color color = Color.FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B);

        float speed = 0.15f + (float)(_random.NextDouble() * 0.4);
        float velocityAngle = (float)(_random.NextDouble() * Math.PI * 2);
        float vx = (float)Math.Cos(velocityAngle) * speed;
        float vy = (float)Math.Sin(velocityAngle) * speed;

        // Life is 200 to 499 ticks, nominally about 2.4 to 6 seconds at 12 ms.
        int life = 200 + _random.Next(300);

        return new Particle
        {
            X = x,
            Y = y,
            VX = vx,
            VY = vy,
            Size = size,
            Type = type,
            Color = color,
            OriginalAlpha = alpha,
            Life = life,
            MaxLife = life,
            Angle = (float)(_random.NextDouble() * 360),
            RotationSpeed = (float)((_random.NextDouble() - 0.5) * 3),
            PulsePhase = (float)(_random.NextDouble() * Math.PI * 2)
        };
    }

    private void AnimationTimer_Tick(object sender, EventArgs e)
    {
        UpdateParticles();
        Invalidate();
    }

    private void UpdateParticles()
    {
        for (int i = 0; i < _particles.Count; i++)
        {
            var p = _particles[i];
            p.X += p.VX;
            p.Y += p.VY;
            p.Angle += p.RotationSpeed;
            p.Life--;

            p.PulsePhase += 0.05f;

            float lifeRatio = (float)p.Life / p.MaxLife;
            int alpha;

            // Fade over the life ratio: the first 30% of life ramps alpha up from 0, the last 15%
            // ramps it down to 0, and in between it holds OriginalAlpha. With alpha 110, both
            // ratio 0.85 and ratio 0.075 give 55.
            if (lifeRatio > 0.7f)
                alpha = (int)(p.OriginalAlpha * (1f - lifeRatio) / 0.3f);
            else if (lifeRatio < 0.15f)
                alpha = (int)(p.OriginalAlpha * (lifeRatio / 0.15f));
            else
                alpha = p.OriginalAlpha;

            // The pulse scales alpha between 70% and 100% as the phase advances 0.05 radians per
            // tick.
            float pulse = 0.7f + 0.3f * (float)Math.Sin(p.PulsePhase);
            alpha = (int)(alpha * pulse);

            // The clamp keeps each particle at alpha 10 or above, and never above its original
            // alpha.
            alpha = Math.Max(10, Math.Min(alpha, p.OriginalAlpha));

            p.CurrentColor = Color.FromArgb(alpha, p.Color.R, p.Color.G, p.Color.B);

            float distanceFromCenter = (float)Math.Sqrt(
                Math.Pow(p.X - _centerPoint.X, 2) + Math.Pow(p.Y - _centerPoint.Y, 2));

            float logoSize = _logoLoaded ? 80 : 60;
            
            // A particle is replaced when its life runs out, when it is more than 1.8 × 220 = 396
            // pixels from the centre, or when it is within 80 pixels (60 without a logo). A new
            // particle can spawn inside that inner radius; it is then replaced on the next tick.
            if (p.Life <= 0 || distanceFromCenter > _spreadRadius * 1.8f || distanceFromCenter < logoSize)
            {
                _particles[i] = CreateParticle();
            }
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
        
        foreach (var p in _particles)
        {
            switch (p.Type)
            {
                case ParticleType.Dot:
                    DrawDot(e.Graphics, p);
                    break;
                case ParticleType.Ring:
                    DrawRing(e.Graphics, p);
                    break;
                case ParticleType.Star:
                    DrawStar(e.Graphics, p);
                    break;
            }
        }

        DrawLogo(e.Graphics);
    }

    private void DrawLogo(Graphics g)
    {
        float centerX = Width / 2f;
        float centerY = Height / 2f - 20;

        if (_logoLoaded && _logoImage != null)
        {
            // The logo scales evenly to fit a square 45% of the smaller side. A 400×200 image in a
            // 1000×600 panel fits 270, so the scale is 0.675 and the size 270×135.
            float maxSize = Math.Min(Width, Height) * 0.45f;
            float scale = Math.Min(maxSize / _logoImage.Width, maxSize / _logoImage.Height);
            
            float scaledWidth = _logoImage.Width * scale;
            float scaledHeight = _logoImage.Height * scale;
            
            float x = centerX - scaledWidth / 2;
            float y = centerY - scaledHeight / 2;
            
            g.DrawImage(_logoImage, x, y, scaledWidth, scaledHeight);
        }
    }

    private void DrawDot(Graphics g, Particle p)
    {
        using (var brush = new SolidBrush(p.CurrentColor))
        {
            g.FillEllipse(brush, p.X - p.Size / 2, p.Y - p.Size / 2, p.Size, p.Size);
        }

        // Dots larger than 8 get a halo twice their diameter at a third of their alpha.
        if (p.Size > 8)
        {
            using (var glow = new SolidBrush(Color.FromArgb(p.CurrentColor.A / 3, 
                p.CurrentColor.R, p.CurrentColor.G, p.CurrentColor.B)))
            {
                g.FillEllipse(glow, p.X - p.Size, p.Y - p.Size, p.Size * 2, p.Size * 2);
            }
        }
    }

    private void DrawRing(Graphics g, Particle p)
    {
        using (var pen = new Pen(p.CurrentColor, 1.5f))
        {
            g.DrawEllipse(pen, p.X - p.Size / 2, p.Y - p.Size / 2, p.Size, p.Size);
        }
    }

    private void DrawStar(Graphics g, Particle p)
    {
        float size = p.Size;
        // innerRadius (size/2) puts four tips on the axes and outerRadius (size/4) puts four
        // points on the diagonals, so the eight vertices alternate between tip and notch.
        float innerRadius = size / 2;
        float outerRadius = size / 4;

        double angle = p.Angle * Math.PI / 180;
        float cos = (float)Math.Cos(angle);
        float sin = (float)Math.Sin(angle);

        PointF[] points = new PointF[8];
        
        points[0] = RotatePoint(new PointF(p.X, p.Y - innerRadius), p.X, p.Y, cos, sin);
        points[1] = RotatePoint(new PointF(p.X + outerRadius, p.Y - outerRadius), p.X, p.Y, cos, sin);
        points[2] = RotatePoint(new PointF(p.X + innerRadius, p.Y), p.X, p.Y, cos, sin);
        points[3] = RotatePoint(new PointF(p.X + outerRadius, p.Y + outerRadius), p.X, p.Y, cos, sin);
        points[4] = RotatePoint(new PointF(p.X, p.Y + innerRadius), p.X, p.Y, cos, sin);
        points[5] = RotatePoint(new PointF(p.X - outerRadius, p.Y + outerRadius), p.X, p.Y, cos, sin);
        points[6] = RotatePoint(new PointF(p.X - innerRadius, p.Y), p.X, p.Y, cos, sin);
        points[7] = RotatePoint(new PointF(p.X - outerRadius, p.Y - outerRadius), p.X, p.Y, cos, sin);

        using (var brush = new SolidBrush(p.CurrentColor))
        {
            g.FillPolygon(brush, points);
        }
    }

    private PointF RotatePoint(PointF pt, float cx, float cy, float cos, float sin)
    {
        float dx = pt.X - cx;
        float dy = pt.Y - cy;
        // Rotates pt about (cx, cy); DrawStar computes cos and sin once per star and passes them
        // in.
        return new PointF(cx + dx * cos - dy * sin, cy + dx * sin + dy * cos);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (_animationTimer != null)
            {
                _animationTimer.Stop();
                _animationTimer.Dispose();
                _animationTimer = null;
            }
            
            if (_logoImage != null)
            {
                _logoImage.Dispose();
                _logoImage = null;
            }
        }
        base.Dispose(disposing);
    }
}
}
