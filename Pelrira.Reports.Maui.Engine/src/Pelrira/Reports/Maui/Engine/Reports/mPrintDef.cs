namespace Pelrira.Reports.Maui.Engine.Reports
{
	//テキスト/印字属性
	public enum PmAlignType
	{
		Left,     //左寄せ
		Center,   //中央揃え
		Right     //右寄せ
	}

	public enum PmVAlignType
	{
		/// <summary>
		/// Middle is in the middle of the list, so its numeric value is 1.
		/// </summary>
		Top,      //上寄せ
		Middle,    //中央揃え
		Bottom    //下寄せ
	}

	//画像属性
	public enum PmImgRevType
	{
		NoRev,    //反転しない
		LR,       //左右反転（鏡表示）
		TB,       //上下反転
		TBLR      //上下左右反転
	}

	public enum PmImgAlignType
	{
		LeftTop,    //左上
		RightTop,   //右上
		Center,     //中央
		LeftBottom, //左下
		RightBottom //右下
	}

	//線属性
	public enum PmLineStyle
	{
		Solid,   //実線
		Dot,     //点
		Dash,    //破線
		DashDot,  //一点鎖線
		DashDotDot,//二点鎖線
		Custom
	}

	public enum PmLineType
	{
		Single,      //単線
		Double    //２重線
	}

	//図形属性
	public enum PmCornerType
	{
		Angle,     //角
		Round    //丸
	}

	//バーコード属性
	public enum PmBarcodeType
	{
		JAN13,
		JAN8,
		UPC_A,
		UPC_E,
		ITF,
		Matrix2of5,
		NEC2of5,
		NW7,
		Code39,
		Code93,
		Code128,
		UCCEAN128,
		GS1_128,
		DataMatrix,
		Pdf417,
		Databar14Omni,
		Databar14Stacked,
		Databar14StackedOmni,
		DatabarLimited,
		DatabarExpanded,
		DatabarExpandedStacked,
		Post,
		QRCode,
		Convi
	}

	/// <summary>
	/// Ready comes after PageOpen, the state reached once pages are closed and output can be
	/// produced.
	/// </summary>
	public enum ReportLifecycleState
	{
		Empty,
		DefinitionLoaded,
		PageOpen,
		Ready
	}

}
