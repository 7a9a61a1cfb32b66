/*
 * A fixed list of common label sizes offered beside the width and height fields. Every size falls
 * inside MediaSetting's 10–1000 mm range.
 */
using CallaVia.PrintClient.Printing;

namespace CallaVia.PrintClient.Ui;

public sealed record LabelPreset(string Name, MediaSize Size);

/// <summary>The label sizes printers are actually loaded with, so nobody has to work them out in millimetres.</summary>
public static class LabelPresets
{
    public static IReadOnlyList<LabelPreset> All { get; } =
    [
        new("100 × 150 mm", new MediaSize(100, 150)),
        new("4 × 6\" (101,6 × 152,4 mm)", new MediaSize(101.6, 152.4)),
        new("100 × 190 mm", new MediaSize(100, 190)),
        new("100 × 100 mm", new MediaSize(100, 100)),
        new("100 × 50 mm", new MediaSize(100, 50)),
        new("90 × 30 mm", new MediaSize(90, 30)),
        new("60 × 40 mm", new MediaSize(60, 40)),
        new("57 × 32 mm", new MediaSize(57, 32)),
    ];
}
