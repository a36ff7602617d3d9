namespace Pelrira.Reports.Pdf {
	/// <summary>
	/// RectangleEx の概要の説明です。
	/// </summary>
	internal class PdfRectangle : PdfArray {
		private float left_;
		private float top_;
		private float right_;
		private float bottom_;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="left">左端</param>
		/// <param name="top">上端</param>
		/// <param name="right">右端</param>
		/// <param name="bottom">下端</param>
		public PdfRectangle(int left, int top, int right, int bottom) {
			// Coordinates are stored as floats; the int properties truncate them toward zero, so
			// for example 10.7 reads as 10.
			left_ = left;
			top_ = top;
			right_ = right;
			bottom_ = bottom;
		}
		public PdfRectangle(float left, float top, float right, float bottom) {
			left_ = left;
			top_ = top;
			right_ = right;
			bottom_ = bottom;
		}

		/// <summary>
		/// 左端getter
		/// </summary>
		public int Left {get {return (int)left_;}}

		/// <summary>
		/// 上端getter
		/// </summary>
		public int Top {get {return (int)top_;}}

		/// <summary>
		/// 右端getter
		/// </summary>
		public int Right {get {return (int)right_;}}
		
		/// <summary>
		/// 下端getter
		/// </summary>
		public int Bottom {get {return (int)bottom_;}}

		/// <summary>
		/// PhysicalBottom and PhysicalWidth keep the fractional part that Bottom and Width drop.
		/// </summary>
		internal float PhysicalBottom {get {return bottom_;}}
		internal float PhysicalWidth {get {return right_ - left_;}}

		/// <summary>
		/// 横幅getter
		/// </summary>
		public int Width {get {return (int)(right_ - left_);}}

		/// <summary>
		/// 高さgetter
		/// </summary>
		public int Height {get {return (int)(bottom_ - top_);}}

		/// <summary>
		/// The array is rebuilt on each call, so repeated ToString calls never add the four values
		/// twice.
		/// </summary>
		public override string ToString() {
			Clear();
			Add(left_);
			Add(top_);
			Add(right_);
			Add(bottom_);
			return base.ToString();
		}
	}
}
