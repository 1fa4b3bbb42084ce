using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomProgressBar
{
    /// <summary>
    /// A flat progress bar: it fills the share of Value between Minimum and Maximum in
    /// ProgressBarColor, or the whole bar while IsIndeterminate, inside a ProgressBarBorderColor
    /// border.
    /// </summary>
    public class CustomProgressBar : Control
    {
        private int minimum;
        private int maximum = 100;
        private int value;
        private bool isIndeterminate;
        private Color progressBarColor = Color.LimeGreen;
        private Color progressBarBorderColor = Color.Transparent;

        public CustomProgressBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        [DefaultValue(false)]
        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set { isIndeterminate = value; Invalidate(); }
        }

        [DefaultValue(0)]
        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        [DefaultValue(100)]
        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        [DefaultValue(0)]
        public int Value
        {
            get { return value; }
            set { this.value = value; Invalidate(); }
        }

        public Color ProgressBarColor
        {
            get { return progressBarColor; }
            set { progressBarColor = value; Invalidate(); }
        }

        public Color ProgressBarBorderColor
        {
            get { return progressBarBorderColor; }
            set { progressBarBorderColor = value; Invalidate(); }
        }

        /// <summary>
        /// The font of the bar's text.
        /// </summary>
        public Font ProgressFont
        {
            get { return Font; }
            set { Font = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float share = isIndeterminate ? 1f : Math.Max(0f, Math.Min(1f, (float)(value - minimum) / (maximum - minimum)));
            using (Brush brush = new SolidBrush(progressBarColor))
                e.Graphics.FillRectangle(brush, 0, 0, Width * share, Height);
            using (Pen pen = new Pen(progressBarBorderColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor);
        }
    }
}
