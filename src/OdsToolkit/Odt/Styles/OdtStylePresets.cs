/*
 * Describes a named style with a font part, created empty and replaceable, plus an optional
 * background color; the font part holds name, size, color and bold, italic and underline flags.
 */
namespace OdsToolkit.Odt.Styles;

public sealed class OdtStyleDefinition
{
    public OdtStyleDefinition(string name)
    {
        Name = name;
        Font = new OdtFontStyle();
    }

    public string Name { get; }

    public OdtFontStyle Font { get; set; }

    public string? BackgroundColor { get; set; }
}

public sealed class OdtFontStyle
{
    public string? FontName { get; set; }

    public double? FontSize { get; set; }

    public bool Bold { get; set; }

    public bool Italic { get; set; }

    public bool Underline { get; set; }

    public string? FontColor { get; set; }
}
