/*
 * Builds GDI+ pens for report strokes and rescales their dash pattern and offset so dash lengths
 * follow the rounded device stroke width rather than the raw pen width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Pelrira.Reports.Maui.Engine.Core;

namespace App.Pdf;

internal static class PenFactory
{
	internal static void ApplyDashScaling(Pen pen, ReportObject obj)
	{
		if(pen.Width<= 0 || pen.DashStyle==DashStyle.Solid)
			return;
		float penWidth=(float)obj.StrokeWidth*23.622047F;
		float rounded=(float)Math.Truncate(penWidth);
		// Rounds to nearest, exact halves down, with a minimum of 1: StrokeWidth 0.5 gives 11.81,
		// which becomes 12.
		float integralWidth=Math.Max(1F, rounded+(penWidth-rounded>0.5F ? 1 : 0));
		float ratio=integralWidth*0.12F/pen.Width;
		float oldOffset=pen.DashOffset;
		pen.DashPattern=pen.DashPattern.Select(value=>value*ratio).ToArray();
		pen.DashOffset=oldOffset*ratio;
	}

	internal static Pen CreatePen(Color color, ReportObject obj, float width)
	{
		var pen=new Pen(color, width);
		if(width>0) Pelrira.Reports.WindowsServer.GdiPageRenderer.ApplyStrokeStyle(pen, obj);
		ApplyDashScaling(pen, obj);
		return pen;
	}
}
