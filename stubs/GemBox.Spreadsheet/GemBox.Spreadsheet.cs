// Stand-in for GemBox.Spreadsheet, which no package registry serves here. It holds only the
// members that ExcelViewerUserControl calls: the .xlsx reading and writing is handed on to
// ClosedXML, the HTML page is a plain table of the sheet's cells, and the PDF is written by a short
// writer of its own with the standard Helvetica font.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet;

public static class SpreadsheetInfo
{
    /// <summary>
    /// The stand-in has no free-mode limits, so the key changes nothing.
    /// </summary>
    public static void SetLicense(string serialKey)
    {
    }
}

public enum SelectionType
{
    ActiveSheet,
    EntireFile
}

public abstract class SaveOptions
{
    public static SaveOptions HtmlDefault => new HtmlSaveOptions();

    internal abstract void Save(ExcelFile file, string path);
}

internal sealed class HtmlSaveOptions : SaveOptions
{
    /// <summary>
    /// Writes the first sheet's used cells as one HTML table, each cell as Excel formats it.
    /// </summary>
    internal override void Save(ExcelFile file, string path)
    {
        var html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n<table border=\"1\">\n");
        // Only the first sheet's cell texts are written, with no styles, merges or column widths;
        // GemBox's HTML export keeps cell formatting and, by default, takes the active sheet
        // rather than the first.
        ExcelWorksheet worksheet = file.Worksheets[0];
        for (int row = 1; row <= worksheet.LastRow; row++)
        {
            html.Append("<tr>");
            for (int column = 1; column <= worksheet.LastColumn; column++)
            {
                html.Append("<td>").Append(WebUtility.HtmlEncode(worksheet.Text(row, column))).Append("</td>");
            }
            html.Append("</tr>\n");
        }
        html.Append("</table>\n</body></html>\n");
        File.WriteAllText(path, html.ToString(), Encoding.UTF8);
    }
}

public sealed class PdfSaveOptions : SaveOptions
{
    public SelectionType SelectionType { get; set; } = SelectionType.ActiveSheet;

    /// <summary>
    /// Lays out each sheet's cell texts on A4 pages, columns as wide as in the sheet, inside the
    /// sheet's print margins; FitToPage scales the sheet down to one page wide when
    /// FitWorksheetWidthToPages is 1 and one page high when FitWorksheetHeightToPages is 1 (0 sets
    /// no limit).
    /// </summary>
    internal override void Save(ExcelFile file, string path)
    {
        const double largeurPage = 595, hauteurPage = 842, pointsParPouce = 72;
        var pages = new List<string>();
        // ActiveSheet takes the first sheet here, whatever sheet the workbook marks as active,
        // whereas GemBox exports the active one.
        IEnumerable<ExcelWorksheet> feuilles = SelectionType == SelectionType.EntireFile ? file.Worksheets : file.Worksheets.Take(1);
        foreach (ExcelWorksheet worksheet in feuilles)
        {
            PrintOptions options = worksheet.PrintOptions;
            double gauche = options.LeftMargin * pointsParPouce, haut = options.TopMargin * pointsParPouce;
            double largeurUtile = largeurPage - gauche - options.RightMargin * pointsParPouce;
            double hauteurUtile = hauteurPage - haut - options.BottomMargin * pointsParPouce;

            var positions = new double[worksheet.LastColumn + 2];
            for (int column = 1; column <= worksheet.LastColumn; column++)
            {
                positions[column + 1] = positions[column] + (worksheet.ColumnWidth(column) * 7 + 5) * 0.75;
            }
            double hauteurTotale = Enumerable.Range(1, worksheet.LastRow).Sum(worksheet.RowHeight);
            double echelle = 1;
            if (options.FitToPage && options.FitWorksheetWidthToPages == 1 && positions[^1] > largeurUtile)
            {
                echelle = largeurUtile / positions[^1];
            }
            if (options.FitToPage && options.FitWorksheetHeightToPages == 1 && hauteurTotale * echelle > hauteurUtile)
            {
                echelle = hauteurUtile / hauteurTotale;
            }

            var contenu = new StringBuilder();
            double y = hauteurPage - haut;
            for (int row = 1; row <= worksheet.LastRow; row++)
            {
                double hauteurLigne = worksheet.RowHeight(row) * echelle;
                if (y - hauteurLigne < hauteurPage - haut - hauteurUtile && contenu.Length > 0)
                {
                    pages.Add(contenu.ToString());
                    contenu.Clear();
                    y = hauteurPage - haut;
                }
                y -= hauteurLigne;
                for (int column = 1; column <= worksheet.LastColumn; column++)
                {
                    string texte = worksheet.Text(row, column);
                    if (texte.Length > 0)
                    {
                        string echappe = texte.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", "").Replace("\n", " ");
                        contenu.Append(FormattableString.Invariant($"BT /F1 {10 * echelle:0.##} Tf {gauche + positions[column] * echelle:0.##} {y + 3 * echelle:0.##} Td ({echappe}) Tj ET\n"));
                    }
                }
            }
            pages.Add(contenu.ToString());
        }
        EcrirePdf(path, pages, largeurPage, hauteurPage);
    }

    private static void EcrirePdf(string path, List<string> pages, double largeurPage, double hauteurPage)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Text is written in code page 1252 with the built-in Helvetica, so any character outside
        // that code page comes out as '?'; GemBox embeds the fonts it needs instead.
        Encoding winAnsi = Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
        var objets = new List<byte[]>
        {
            winAnsi.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
            winAnsi.GetBytes($"<< /Type /Pages /Count {pages.Count} /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] >>"),
            winAnsi.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>")
        };
        foreach (string page in pages)
        {
            byte[] flux = winAnsi.GetBytes(page);
            objets.Add(winAnsi.GetBytes(FormattableString.Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {largeurPage} {hauteurPage}] /Resources << /Font << /F1 3 0 R >> >> /Contents {objets.Count + 2} 0 R >>")));
            objets.Add(winAnsi.GetBytes($"<< /Length {flux.Length} >>\nstream\n").Concat(flux).Concat(winAnsi.GetBytes("\nendstream")).ToArray());
        }

        using var sortie = new MemoryStream();
        void Ecrire(string texte) => sortie.Write(winAnsi.GetBytes(texte));
        Ecrire("%PDF-1.4\n");
        var decalages = new List<long>();
        for (int i = 0; i < objets.Count; i++)
        {
            decalages.Add(sortie.Position);
            Ecrire($"{i + 1} 0 obj\n");
            sortie.Write(objets[i]);
            Ecrire("\nendobj\n");
        }
        long debutXref = sortie.Position;
        Ecrire($"xref\n0 {objets.Count + 1}\n0000000000 65535 f \n");
        foreach (long decalage in decalages)
        {
            Ecrire($"{decalage:D10} 00000 n \n");
        }
        Ecrire($"trailer\n<< /Size {objets.Count + 1} /Root 1 0 R >>\nstartxref\n{debutXref}\n%%EOF\n");
        File.WriteAllBytes(path, sortie.ToArray());
    }
}

public sealed class ExcelFile
{
    private readonly XLWorkbook classeur;

    private ExcelFile(XLWorkbook classeur)
    {
        this.classeur = classeur;
        Worksheets = classeur.Worksheets.Select(feuille => new ExcelWorksheet(feuille)).ToList();
    }

    public IReadOnlyList<ExcelWorksheet> Worksheets { get; }

    /// <summary>
    /// Only workbooks that ClosedXML can open are read, whatever the extension, whereas GemBox's
    /// Load picks among XLSX, XLS, CSV, ODS and other formats by extension.
    /// </summary>
    public static ExcelFile Load(string path) => new ExcelFile(new XLWorkbook(path));

    /// <summary>
    /// Every path is written through ClosedXML's SaveAs, whereas GemBox's Save(path) chooses the
    /// output format from the file extension.
    /// </summary>
    public void Save(string path) => classeur.SaveAs(path);

    public void Save(string path, SaveOptions options) => options.Save(this, path);
}

public sealed class ExcelWorksheet
{
    private readonly IXLWorksheet feuille;

    internal ExcelWorksheet(IXLWorksheet feuille)
    {
        this.feuille = feuille;
        Cells = new CellRange(feuille, null);
        Rows = new RowCollection(this);
        IXLMargins marges = feuille.PageSetup.Margins;
        // Only the margins come from the sheet's page setup: FitToPage and both fit counts start
        // as false and 0, whereas GemBox loads them from the file.
        PrintOptions = new PrintOptions { TopMargin = marges.Top, BottomMargin = marges.Bottom, LeftMargin = marges.Left, RightMargin = marges.Right };
    }

    public CellRange Cells { get; }

    public RowCollection Rows { get; }

    public PrintOptions PrintOptions { get; }

    internal int LastRow => feuille.LastRowUsed()?.RowNumber() ?? 0;

    internal int LastColumn => feuille.LastColumnUsed()?.ColumnNumber() ?? 0;

    internal IXLWorksheet Feuille => feuille;

    internal string Text(int row, int column) => feuille.Cell(row, column).GetFormattedString(CultureInfo.CurrentCulture);

    internal double ColumnWidth(int column) => feuille.Column(column).Width;

    internal double RowHeight(int row) => feuille.Row(row).Height;
}

public sealed class RowCollection
{
    private readonly ExcelWorksheet worksheet;

    internal RowCollection(ExcelWorksheet worksheet) => this.worksheet = worksheet;

    /// <summary>
    /// Rows are numbered from 0, as in GemBox; the count runs to the last row that holds anything.
    /// </summary>
    public ExcelRow this[int index] => new ExcelRow(worksheet.Feuille, index + 1);

    public int Count => worksheet.LastRow;
}

public sealed class ExcelRow
{
    private readonly IXLWorksheet feuille;
    private readonly int numero;

    internal ExcelRow(IXLWorksheet feuille, int numero)
    {
        this.feuille = feuille;
        this.numero = numero;
        Cells = new CellRange(feuille, numero);
    }

    public CellRange Cells { get; }

    /// <summary>
    /// The cells from column A to the last one used in this row.
    /// </summary>
    public IReadOnlyList<ExcelCell> AllocatedCells =>
        Enumerable.Range(0, feuille.Row(numero).LastCellUsed()?.Address.ColumnNumber ?? 0).Select(i => Cells[i]).ToList();
}

public sealed class CellRange
{
    private readonly IXLWorksheet feuille;
    private readonly int? ligne;

    internal CellRange(IXLWorksheet feuille, int? ligne)
    {
        this.feuille = feuille;
        this.ligne = ligne;
    }

    public ExcelCell this[string name] => new ExcelCell(feuille.Cell(name));

    /// <summary>
    /// Within a row, the cell in the column numbered from 0.
    /// </summary>
    public ExcelCell this[int column] => new ExcelCell(feuille.Cell(ligne ?? 1, column + 1));
}

public sealed class ExcelCell
{
    private readonly IXLCell cellule;

    internal ExcelCell(IXLCell cellule) => this.cellule = cellule;

    public object? Value
    {
        get
        {
            XLCellValue valeur = cellule.Value;
            return valeur.Type switch
            {
                XLDataType.Blank => null,
                XLDataType.Boolean => valeur.GetBoolean(),
                XLDataType.Number => valeur.GetNumber(),
                XLDataType.DateTime => valeur.GetDateTime(),
                XLDataType.TimeSpan => valeur.GetTimeSpan(),
                _ => valeur.ToString(CultureInfo.CurrentCulture)
            };
        }
        set => cellule.Value = value == null ? Blank.Value : XLCellValue.FromObject(value, CultureInfo.CurrentCulture);
    }
}

public sealed class PrintOptions
{
    public bool FitToPage { get; set; }

    public int FitWorksheetHeightToPages { get; set; }

    public int FitWorksheetWidthToPages { get; set; }

    /// <summary>
    /// Margins are in inches.
    /// </summary>
    public double TopMargin { get; set; }

    public double BottomMargin { get; set; }

    public double LeftMargin { get; set; }

    public double RightMargin { get; set; }
}
