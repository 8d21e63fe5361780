/*
 * Holds the GUI's fixed color palette, grouped by purpose into nested static classes so callers
 * read values such as IndustrialColor.Card.Border. Each value is a public static field that is set
 * once, when its nested class is first used. The fields are not readonly, so an assignment
 * anywhere changes the color every later reader gets.
 */
using System.Drawing;

namespace WELTADOR.Gui
{
    public static class IndustrialColor
    {
        public static class Background
        {
            /// <summary>
            /// Three-argument FromArgb builds an opaque color from red, green and blue.
            /// </summary>
            public static Color Primary = Color.FromArgb(232, 236, 241);
            public static Color Secondary = Color.FromArgb(208, 216, 224);
            public static Color Brand = Color.FromArgb(226, 232, 240);
            public static Color BrandDark = Color.FromArgb(194, 204, 218);
        }
        public static class Card
        {
            public static Color Surface = Color.FromArgb(250, 251, 252);
            public static Color SurfaceDark = Color.FromArgb(240, 242, 245);
            public static Color Border = Color.FromArgb(220, 224, 230);
            public static Color BorderLight = Color.FromArgb(240, 242, 246);
            /// <summary>
            /// With four arguments the first is alpha: 25 of 255 over black gives a faint
            /// translucent shadow, and InnerShadow at 15 is fainter still.
            /// </summary>
            public static Color Shadow = Color.FromArgb(25, 0, 0, 0);
            public static Color InnerShadow = Color.FromArgb(15, 0, 0, 0);
        }
        public static class Text
        {
            public static Color Primary = Color.FromArgb(30, 41, 59);
            public static Color Secondary = Color.FromArgb(100, 116, 139);
            public static Color Tertiary = Color.FromArgb(148, 163, 184);
            public static Color Placeholder = Color.FromArgb(186, 196, 214);
        }
        public static class Accent
        {
            public static Color Primary = Color.FromArgb(26, 54, 93);
            public static Color Secondary = Color.FromArgb(38, 70, 83);
            public static Color Blue = Color.FromArgb(44, 85, 136);
            public static Color Cyan = Color.FromArgb(38, 166, 154);
            public static Color Light = Color.FromArgb(74, 105, 189);
        }
        public static class Particle
        {
            /// <summary>
            /// Seven colors whose alpha falls from 180 to 60 in steps of 20, so later entries draw
            /// more transparent; an index past 6 throws IndexOutOfRangeException.
            /// </summary>
            public static Color[] Colors = new Color[]
            {
                Color.FromArgb(180, 26, 54, 93),
                Color.FromArgb(160, 38, 70, 83),
                Color.FromArgb(140, 44, 85, 136),
                Color.FromArgb(120, 74, 105, 189),
                Color.FromArgb(100, 100, 130, 190),
                Color.FromArgb(80, 130, 160, 200),
                Color.FromArgb(60, 160, 185, 210),
            };
        }
        public static class Button
        {
            /// <summary>
            /// Same RGB as Accent.Primary, but Color is a struct and each field holds its own copy,
            /// so changing one leaves the other as it was.
            /// </summary>
            public static Color PrimaryBg = Color.FromArgb(26, 54, 93);
            public static Color PrimaryBgHover = Color.FromArgb(38, 74, 118);
            public static Color PrimaryBorder = Color.FromArgb(54, 96, 148);
            public static Color PrimaryText = Color.White;
            public static Color SecondaryBg = Color.White;
            public static Color SecondaryBorder = Color.FromArgb(200, 204, 212);
            public static Color SecondaryBorderHover = Color.FromArgb(160, 166, 178);
            public static Color SecondaryText = Color.FromArgb(71, 85, 105);
            public static Color Highlight = Color.FromArgb(255, 255, 255, 30);
        }
        public static class Status
        {
            public static Color Online = Color.FromArgb(82, 196, 26);
            public static Color Loading = Color.FromArgb(24, 144, 255);
            public static Color Error = Color.FromArgb(239, 68, 68);
        }
    }
}
