/*
 * Writes an OdtDocument to a zipped OpenDocument text package with three entries, mimetype,
 * content.xml and META-INF/manifest.xml, in that order. content.xml gets one paragraph for each
 * line of Text, or for each entry of Paragraphs when Text is empty. Every table follows the
 * paragraphs, with each cell written as a single string paragraph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using OdsToolkit.Odt.Core;
using System.IO.Compression;

namespace OdsToolkit.Odt.IO;

public static class OdtWriter
{
    private const string OdtMimeType = "application/vnd.oasis.opendocument.text";

    public static void Write( string path, OdtDocument document )
    {
        // Creates the target folder if needed; File.Create then replaces any existing file.
        Directory.CreateDirectory( Path.GetDirectoryName( Path.GetFullPath( path ) )! );

        using var output = File.Create( path );
        // Using declarations are disposed in reverse order, so the archive finishes writing before
        // the file stream closes.
        using var archive = new ZipArchive( output, ZipArchiveMode.Create );

        // The mimetype entry is added first and stored without compression, which is the layout
        // OpenDocument packages expect at the start of the archive.
        WriteMimeTypeEntry( archive );
        WriteEntry( archive, "content.xml", BuildContentXml( document ) );
        WriteEntry( archive, "META-INF/manifest.xml", BuildManifestXml() );
    }

    private static void WriteMimeTypeEntry( ZipArchive archive )
    {
        var entry = archive.CreateEntry( "mimetype", CompressionLevel.NoCompression );
        // UTF8Encoding(false) writes no byte order mark, so the entry holds exactly the type
        // string.
        using var writer = new StreamWriter( entry.Open(), new UTF8Encoding( false ) );
        writer.Write( OdtMimeType );
    }

    private static void WriteEntry( ZipArchive archive, string entryName, string content )
    {
        var entry = archive.CreateEntry( entryName, CompressionLevel.Optimal );
        using var writer = new StreamWriter( entry.Open(), new UTF8Encoding( false ) );
        writer.Write( content );
    }

    private static string BuildContentXml( OdtDocument document )
    {
        var officeNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:office:1.0" );
        var textNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:text:1.0" );
        var tableNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:table:1.0" );

        var bodyText = new XElement( officeNs + "text" );
        foreach( var paragraphText in GetParagraphText( document ) )
        {
            bodyText.Add( new XElement( textNs + "p", paragraphText ) );
        }

        foreach( var table in document.Tables )
        {
            var tableElement = new XElement( tableNs + "table" );
            // The widest row sets the column count; a table with no rows gets no column element.
            var columns = table.Rows.Count == 0 ? 0 : table.Rows.Max( r => r.Cells.Count );

            if( columns > 0 )
            {
                // One column element repeated for all columns: rows of 2 and 4 cells give
                // number-columns-repeated 4, while the shorter row is still written with 2 cells.
                tableElement.Add( new XElement( tableNs + "table-column",
                    new XAttribute( tableNs + "number-columns-repeated", columns )
                ) );
            }

            foreach( var row in table.Rows )
            {
                var rowElement = new XElement( tableNs + "table-row" );
                foreach( var cell in row.Cells )
                {
                    // Every cell is typed as string, with its text in one paragraph.
                    var cellElement = new XElement( tableNs + "table-cell",
                        new XAttribute( officeNs + "value-type", "string" ),
                        new XElement( textNs + "p", cell.Text )
                    );
                    rowElement.Add( cellElement );
                }

                tableElement.Add( rowElement );
            }

            bodyText.Add( tableElement );
        }

        // The namespaces are declared on the root so that child elements use the office, text and
        // table prefixes.
        var xml = new XDocument(
            new XDeclaration( "1.0", "UTF-8", null ),
            new XElement( officeNs + "document-content",
                new XAttribute( XNamespace.Xmlns + "office", officeNs ),
                new XAttribute( XNamespace.Xmlns + "text", textNs ),
                new XAttribute( XNamespace.Xmlns + "table", tableNs ),
                new XAttribute( officeNs + "version", "1.2" ),
                new XElement( officeNs + "body", bodyText )
            ) );

        // Serialized without indentation, so no whitespace is added between elements.
        return xml.ToString( SaveOptions.DisableFormatting );
    }

    private static string BuildManifestXml()
    {
        var manifestNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0" );
        // Lists the package root with the document type, and content.xml; the mimetype entry
        // itself is not listed.
        var xml = new XDocument(
            new XDeclaration( "1.0", "UTF-8", null ),
            new XElement( manifestNs + "manifest",
                new XAttribute( XNamespace.Xmlns + "manifest", manifestNs ),
                new XAttribute( manifestNs + "version", "1.2" ),
                new XElement( manifestNs + "file-entry",
                    new XAttribute( manifestNs + "full-path", "/" ),
                    new XAttribute( manifestNs + "media-type", OdtMimeType )
                ),
                new XElement( manifestNs + "file-entry",
                    new XAttribute( manifestNs + "full-path", "content.xml" ),
                    new XAttribute( manifestNs + "media-type", "text/xml" )
                )
            ) );

        return xml.ToString( SaveOptions.DisableFormatting );
    }

    private static IEnumerable<string> GetParagraphText( OdtDocument document )
    {
        // Text goes first: the replacements in files and FullReplaceTextOdtDocument change Text
        // alone, so paragraphs written in its place would undo them.
        if( !string.IsNullOrEmpty( document.Text ) )
        {
            // Splits on each newline character and drops empty entries, so blank lines disappear:
            // with a CR LF newline, "A\r\n\r\nB" gives the paragraphs A and B.
            return document.Text.Split( Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
        }

        // A null paragraph text is written as an empty paragraph.
        return document.Paragraphs.Select( paragraph => paragraph.Text ?? string.Empty );
    }
}
