/*
 * RealTimeImageMaker keeps a fixed row of points spaced x_space pixels apart. Each GetCurrentCurve
 * call shifts every Y one slot left, appends a Y derived from the value's distance to target, and
 * draws the line on a new bitmap over a midline. MLevel and WEIGH_MODE only hold integer codes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace InitGlobalVars
{
    /// <summary>
    /// 即时曲线产生器
    /// </summary>
    public class RealTimeImageMaker
    {
        private float target;
        private float target_space = 30;
        private int width;
        private int height;
        private int x_space = 5;
        private Point[] pointList;
        private Color backColor;
        private Color foreColor;
        /// <summary>
        /// Setting Height or Width after construction leaves pointList as it was, so it changes
        /// only the scaling and the bitmap size.
        /// </summary>
        public int Height { get { return height; } set { height = value; } }
        public int Width { get { return width; } set { width = value; } }

        public RealTimeImageMaker(int width,int height,float target) : this(width, height, target, Color.Gray, Color.Blue)
        {
        }

        public RealTimeImageMaker(int width, int height, float target, Color backColor, Color foreColor)
        {
            this.width = width;
            this.height = height;
            this.target = target;
            this.backColor = backColor;
            this.foreColor = foreColor;
            // Integer division: a width of 300 gives 60 points. DrawLines needs at least two
            // points, so the width must be 10 or more.
            pointList = new Point[width / x_space];
            for (int i = 0; i < pointList.Length; i++)
            {
                pointList[i].X = i * x_space;
                pointList[i].Y = height / 2;
            }
        }

        public Image GetCurrentCurve(float value)
        {
            // Shifting left drops the oldest sample at index 0, while every X stays where it is.
            for (int i = 0; i < pointList.Length-1; i++)
            {
                pointList[i].Y = pointList[i + 1].Y;
            }
            // With target 50, target_space 30 and height 100, a value of 65 gives (1 - 15/30) * 50
            // = 25, and a value of 35 gives 75.
            if (value > target)
                pointList[pointList.Length - 1].Y = (int)((1.0f - (value - target) / target_space) * height / 2);
            else
                pointList[pointList.Length - 1].Y = (int)((1.0f + (target-value) /target_space) * height / 2);
            // A value of target - 30 gives 100, which is clamped to the last row, 99.
            if (pointList[pointList.Length - 1].Y >= height)
                pointList[pointList.Length - 1].Y = height - 1;
            Bitmap bmp = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(bmp);
            g.Clear(backColor);
            // The white midline marks the level where value equals target.
            g.DrawLine(new Pen(Color.White), new Point(0, height / 2), new Point(width - 1, height / 2));
            g.DrawLines(new Pen(foreColor, 3), pointList);
            g.Dispose();
            // Each call allocates a new bitmap that is not disposed here.
            return bmp as Image;
        }
    }
    public class MLevel
    {
        public const int mlActualInOut = 1;
        public const int mlTheoWeight = 2;
        public const int mlAutoOut = 3;
        public const int mlHalfAutoOut = 4;
        public const int mlTheoOutAutoBack = 5;//按理论减料，自动退，变为总料--根据传进取料参数

        public const int mlAutoOutAndAutoBack = 6; //eg：上料口3
        public const int mlHalfAutoOutBack = 7;  //eg：上料口4
        public const int mlActualOutAutoBack = 8;  //eg：上料口4   减实际料重后，自动退料

        public const int mlNotStock = 0;
    }

    public class WEIGH_MODE
    {
        public const int STANDARD_WEIGH = 0;  // Normal Mode = 0,
        public const int PACKAGE_NO_WEIGH = 1; //  Package Without Weighing = 1,
        public const int PREPARE_MATERIAL = 2; //  Prepare Mateiral Mode = 2,
        public const int BREAK_PACKAGE = 3; //  Mateiral Break Package = 3,
        public const int CHANGE_BATCH_1 = 4; //  Change Batch 1 = 4,
        public const int CHANGE_BATCH_2 = 5; //  Change Batch 2  = 5

        public const int DIGITAL=6;

        public const int SCAN_SUB = 7;
        public const int MAKEUP_WEIGH = 8;
        public const int PACKAGE_WEIGH = 9;
        public const int XUPACKAGEWEIGH = 10;
        public const int BAG_COUNT = 100;
    }
}
