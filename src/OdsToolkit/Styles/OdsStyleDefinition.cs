/*
 * Holds a named set of optional style attributes, each kept as a string exactly as it was passed
 * in. Any attribute the caller does not set stays null.
 */
namespace OdsToolkit.Styles
{
    /// <summary>
    /// Logical description of a style presented to the RPA layer.
    /// </summary>
    public sealed class OdsStyleDefinition
    {
        /// <summary>
        /// Only name is positional and required. Every other argument defaults to null, so callers
        /// can use named arguments to set just the attributes they need. No value is validated or
        /// normalised here.
        /// </summary>
        public OdsStyleDefinition(
            string name,
            string backgroundColor = null,
            string border = null,
            string fontColor = null,
            string fontSize = null,
            string fontWeight = null,
            string fontStyle = null,
            string underline = null,
            string numberFormat = null,
            string textRotation = null,
            string horizontalAlignment = null,
            string verticalAlignment = null)
        {
            Name = name;
            BackgroundColor = backgroundColor;
            Border = border;
            FontColor = fontColor;
            FontSize = fontSize;
            FontWeight = fontWeight;
            FontStyle = fontStyle;
            Underline = underline;
            NumberFormat = numberFormat;
            TextRotation = textRotation;
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
        }

        /// <summary>
        /// Stored as given, even null or empty, because the constructor does not check it.
        /// </summary>
        public string Name { get; }

        public string BackgroundColor { get; }

        public string Border { get; }

        public string FontColor { get; }

        public string FontSize { get; }

        public string FontWeight { get; }

        public string FontStyle { get; }

        public string Underline { get; }

        public string NumberFormat { get; }

        public string TextRotation { get; }

        public string HorizontalAlignment { get; }

        public string VerticalAlignment { get; }
    }
}
