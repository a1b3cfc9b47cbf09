/*
 * Loads an OdtDocument from a path that holds either an OpenDocument text package or JSON,
 * choosing between them by the file's first four bytes. For a package, only content.xml is parsed.
 * Top-level paragraphs and headings become Paragraphs, tables directly under the body become
 * Tables, and Text is set to the paragraphs joined with newlines. Table rows are expanded into
 * logical cells, so repeated and spanned cells take up as many positions as they cover.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.IO.Compression;

using OdsToolkit.Odt.Core;

using Newtonsoft.Json;

namespace OdsToolkit.Odt.IO;

public static class OdtReader
{
    public static OdtDocument Read( string path )
    {
        if( LooksLikeZipPackage( path ) )
        {
            return ReadOdtPackage( path );
        }

        var json = File.ReadAllText( path );
        // Any other file is read as JSON; JSON that deserializes to null, such as the text null,
        // gives an empty document.
        return JsonConvert.DeserializeObject<OdtDocument>( json ) ?? new OdtDocument();
    }

    private static bool LooksLikeZipPackage( string path )
    {
        // The stream is closed when this method returns, before the file is opened again for
        // reading.
        using var stream = File.OpenRead( path );
        // Files shorter than four bytes are read as JSON.
        if( stream.Length < 4 )
        {
            return false;
        }

        var header = new byte[ 4 ];
        stream.Read( header, 0, header.Length );

        return header.SequenceEqual( new byte[]
        {
            0x50,
            0x4B,
            0x03,
            0x04
        } );
    }

    private static OdtDocument ReadOdtPackage( string path )
    {
        using var zip = ZipFile.OpenRead( path );
        // A package without content.xml throws InvalidDataException.
        var contentEntry = zip.GetEntry( "content.xml" ) ?? throw new InvalidDataException( "Invalid ODT package: content.xml was not found." );
        using var stream = contentEntry.Open();
        var xml = XDocument.Load( stream );
        return ParseDocument( xml );
    }

    private static OdtDocument ParseDocument( XDocument xml )
    {
        var officeNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:office:1.0" );
        var textNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:text:1.0" );
        var tableNs = XNamespace.Get( "urn:oasis:names:tc:opendocument:xmlns:table:1.0" );
        var document = new OdtDocument();

        var body = xml.Root?.Element( officeNs + "body" )?.Element( officeNs + "text" );
        // With no office:body/office:text under the root, an empty document with empty Text is
        // returned.
        if( body == null )
        {
            return document;
        }

        // Headings and the paragraphs of lists and sections count as paragraphs too; those in
        // tables and those nested in another paragraph, such as a note's, do not.
        foreach( var paragraph in body.Descendants().Where( element => ( element.Name == textNs + "p" || element.Name == textNs + "h" )
                     && !element.Ancestors().Any( ancestor => ancestor.Name == textNs + "p" || ancestor.Name == textNs + "h" || ancestor.Name == tableNs + "table" ) ) )
        {
            // Value joins the text of all descendant nodes, so spans are flattened into one string
            // and elements with no text nodes add nothing.
            var value = paragraph.Value;
            document.Paragraphs.Add( new OdtParagraph
            {
                Text = value
            } );
        }

        // Only tables that are direct children of the body are read.
        foreach( var table in body.Elements( tableNs + "table" ) )
        {
            var parsedTable = new OdtTable();
            // Rows in header-rows and other row groups are read in document order with the rest;
            // the rows of a table nested in a cell are not.
            foreach( var row in table.Descendants( tableNs + "table-row" ).Where( row => row.Ancestors( tableNs + "table" ).First() == table ) )
            {
                var parsedRow = new OdtTableRow();
                // A single covered cell turns off span expansion for every cell in the row, since
                // the covered cells already fill the spanned positions.
                var hasCoveredCells = row.Elements( tableNs + "covered-table-cell" ).Any();

                foreach( var cell in row.Elements() )
                {
                    if( cell.Name == tableNs + "covered-table-cell" )
                    {
                        // Each covered cell becomes an empty cell so that later cells keep their
                        // positions.
                        parsedRow.Cells.Add( new OdtTableCell() );
                        continue;
                    }

                    if( cell.Name != tableNs + "table-cell" )
                    {
                        continue;
                    }

                    // Only direct text:p children count, one line each.
                    var value = string.Join( Environment.NewLine, cell.Elements( textNs + "p" ).Select( p => p.Value ) );
                    var repeated = GetPositiveAttribute( cell, tableNs + "number-columns-repeated" );
                    // A missing, non-numeric or negative count comes back as 0 and is taken as 1.
                    if( repeated == 0 )
                    {
                        repeated = 1;
                    }

                    var spanned = GetPositiveAttribute( cell, tableNs + "number-columns-spanned" );
                    if( spanned == 0 )
                    {
                        spanned = 1;
                    }

                    // Without covered cells, repeated 2 and spanned 3 give 6 cells: positions 0
                    // and 3 get the text and the rest are empty. With covered cells, repeated 2
                    // gives 2 cells that both carry the text.
                    var blockWidth = hasCoveredCells ? 1 : spanned;
                    var totalLogicalCells = repeated * blockWidth;
                    parsedRow.Cells.Add( new OdtTableCell
                    {
                        Text = value
                    } );

                    for( var i = 1; i < totalLogicalCells; i++ )
                    {
                        // A position that starts a new repetition block copies the text; the other
                        // positions are empty filler for the span.
                        var repeatedOriginal = repeated > 1 && i % blockWidth == 0;
                        parsedRow.Cells.Add( new OdtTableCell
                        {
                            Text = repeatedOriginal ? value : string.Empty
                        } );
                    }
                }

                parsedTable.Rows.Add( parsedRow );
            }

            document.Tables.Add( parsedTable );
        }

        document.Text = string.Join( Environment.NewLine, document.Paragraphs.Select( p => p.Text ) );
        return document;
    }

    private static int GetPositiveAttribute( XElement element, XName attributeName )
    {
        // The cast yields null for a missing attribute, and TryParse rejects null.
        if( !int.TryParse( ( string? )element.Attribute( attributeName ), out var value ) )
        {
            return 0;
        }

        return Math.Max( 0, value );
    }
}
