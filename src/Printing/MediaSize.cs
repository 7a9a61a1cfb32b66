/*
 * Stores physical sizes in millimetres, converted from points (25.4 ÷ 72 mm each) or DIPs (25.4 ÷
 * 96 mm each).
 */
namespace CallaVia.PrintClient.Printing;

/// <summary>
/// A physical page size in millimetres.
/// </summary>
public readonly record struct MediaSize(double WidthMm, double HeightMm)
{
    private const double MillimetresPerPoint = 0.35277777777777775;
    public const double SquareToleranceMm = 1.0;
    private const double MillimetresPerDip = 0.26458333333333334;

    /// <summary>
    /// A size within 1 mm of square is neither landscape nor portrait, so 100 × 100.5 mm gives both
    /// false.
    /// </summary>
    public bool IsLandscape => WidthMm - HeightMm > SquareToleranceMm;
    public bool IsPortrait => HeightMm - WidthMm > SquareToleranceMm;
    public MediaSize Turned => new(HeightMm, WidthMm);

    public static MediaSize FromPoints(double widthPt, double heightPt) =>
        new(widthPt * MillimetresPerPoint, heightPt * MillimetresPerPoint);

    public static MediaSize FromDips(double widthDip, double heightDip) =>
        new(widthDip * MillimetresPerDip, heightDip * MillimetresPerDip);

    /// <summary>
    /// The invariant culture keeps a point as the decimal separator on every machine.
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"{Math.Round(WidthMm, 1)} × {Math.Round(HeightMm, 1)} mm");
}
