/*
 * Turns the two size fields into an optional MediaSize and back. Both fields empty means no size,
 * while one empty field or an unusable value is an error. Format shows a size as two strings for
 * the fields, or two empty strings for none.
 */
using System.Globalization;

namespace CallaVia.PrintClient.Printing;

/// <summary>
/// The label size printers are kept in, read from and written to its width and height fields.
/// </summary>
public static class MediaSetting
{
    private const double MinimumMm = 10;
    private const double MaximumMm = 1000;

    public static bool TryParse(string width, string height, out MediaSize? media, out string error)
    {
        media = null;
        error = null;

        var widthGiven = !string.IsNullOrWhiteSpace(width);
        var heightGiven = !string.IsNullOrWhiteSpace(height);
        // Whitespace-only counts as empty, so "  " and "" both return true with media null.
        if (!widthGiven && !heightGiven)
            return true;
        if (widthGiven != heightGiven)
        {
            error = "Enter both width and height, or leave both empty";
            return false;
        }

        // Width is checked first, and its error stops the height check, so only one message is
        // returned at a time.
        error = ReadMillimetres(width, "Width", out var w) ?? ReadMillimetres(height, "Height", out var h);
        if (error != null)
            return false;
        // The height is read again here because h is assigned only once the width has passed. Both
        // checks have passed by this point.
        media = new MediaSize(w, ReadMillimetresUnchecked(height));
        return true;
    }

    public static IReadOnlyList<string> Format(MediaSize? media)
        => media is { } m ? [Show(m.WidthMm), Show(m.HeightMm)] : ["", ""];

    /// <returns>The reason it could not be used, or null.</returns>
    private static string ReadMillimetres(string text, string side, out double millimetres)
    {
        if (!TryNumber(text, out millimetres))
            return side + " must be a number of millimetres";
        if (millimetres < MinimumMm || millimetres > MaximumMm)
            return FormattableString.Invariant($"{side} must be between {MinimumMm} and {MaximumMm} mm");
        return null;
    }

    private static double ReadMillimetresUnchecked(string text)
    {
        TryNumber(text, out var millimetres);
        return millimetres;
    }

    /// <summary>
    /// A comma becomes a point before parsing with the invariant culture, so "101,6" and "101.6"
    /// both give 101.6. A leading minus parses but then fails the range check, and thousands
    /// separators are not accepted.
    /// </summary>
    private static bool TryNumber(string text, out double value)
        => double.TryParse(text.Trim().Replace(',', '.'),
            NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Rounded to one decimal and written with a point, for example 101.6 as "101.6" and 100 as
    /// "100". TryNumber reads both back unchanged.
    /// </summary>
    private static string Show(double millimetres)
        => Math.Round(millimetres, 1).ToString(CultureInfo.InvariantCulture);
}
