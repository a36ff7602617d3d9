namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>Immutable rectangular bounds in report document coordinates.</summary>
/// <param name="Left">The left X coordinate.</param>
/// <param name="Top">The top Y coordinate.</param>
/// <param name="Right">The right X coordinate.</param>
/// <param name="Bottom">The bottom Y coordinate.</param>
public readonly record struct DesignerBounds(double Left, double Top, double Right, double Bottom)
{
    /// <summary>Gets the bound width.</summary>
    public double Width => Right - Left;
    /// <summary>Gets the bound height.</summary>
    public double Height => Bottom - Top;
}

/// <summary>Immutable point in report document coordinates.</summary>
/// <param name="X">The point X coordinate.</param>
/// <param name="Y">The point Y coordinate.</param>
public readonly record struct DesignerPoint(double X, double Y);
