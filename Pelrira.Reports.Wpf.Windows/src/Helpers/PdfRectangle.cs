/*
 * Holds four float edges and serves them as truncated integers to all callers and as raw floats to
 * internal ones. ToString refills the underlying PDF array from the edges on every call, so it
 * always reflects the stored values.
 */
namespace Helpers
{
    internal class PdfRectangle : global::Pdf.Core.PdfArray
    {
        /// <summary>
        /// Edges stay floats even when the int constructor is used, so the int and float views
        /// agree for whole-number input.
        /// </summary>
        private float left_;
        private float top_;
        private float right_;
        private float bottom_;

        public PdfRectangle(int left, int top, int right, int bottom)
        {
            left_ = left;
            top_ = top;
            right_ = right;
            bottom_ = bottom;
        }

        public PdfRectangle(float left, float top, float right, float bottom)
        {
            left_ = left;
            top_ = top;
            right_ = right;
            bottom_ = bottom;
        }

        /// <summary>
        /// The cast to int truncates toward zero: 10.7 gives 10 and -3.9 gives -3.
        /// </summary>
        public int Left
        {
            get { return (int)left_; }
        }

        public int Top
        {
            get { return (int)top_; }
        }

        public int Right
        {
            get { return (int)right_; }
        }

        public int Bottom
        {
            get { return (int)bottom_; }
        }

        internal float PhysicalBottom
        {
            get { return bottom_; }
        }

        internal float PhysicalWidth
        {
            get { return right_ - left_; }
        }

        /// <summary>
        /// Truncates after subtracting, so it can differ from Right - Left: left 1.6 and right 4.2
        /// give (int)2.6 = 2, while 4 - 1 = 3.
        /// </summary>
        public int Width
        {
            get { return (int)(right_ - left_); }
        }

        /// <summary>
        /// Negative when bottom is smaller than top; no ordering of the edges is enforced.
        /// </summary>
        public int Height
        {
            get { return (int)(bottom_ - top_); }
        }

        public override string ToString()
        {
            // Clearing first stops repeated calls from appending a second set of four values.
            Clear();
            Add(left_);
            Add(top_);
            Add(right_);
            Add(bottom_);
            return base.ToString();
        }
    }
}
