// Stand-in for the platform's document renderer: lays the controls out top to bottom and draws them
// with PdfPig's builder. Characters the standard fonts lack are written as '?'.
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Processing.Document.Controls;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace CALRIBEX.LANVARO.Processing.Document
{
    internal class PdfRenderer
    {
        private const double PointsPerMillimeter = 72.0 / 25.4;
        private const double LineSpacing = 1.3;

        private readonly Document _document;
        private readonly PdfDocumentBuilder _builder = new PdfDocumentBuilder();
        private readonly PdfDocumentBuilder.AddedFont _regular;
        private readonly PdfDocumentBuilder.AddedFont _bold;
        private readonly Dictionary<char, bool> _printable = new Dictionary<char, bool>();

        private PdfPageBuilder _page;
        private double _width;
        private double _height;
        private double _y;

        internal PdfRenderer(Document document)
        {
            _document = document;
            _regular = _builder.AddStandard14Font(Standard14Font.Helvetica);
            _bold = _builder.AddStandard14Font(Standard14Font.HelveticaBold);
        }

        private double Margin => Millimeters(_document.Style.Margin.Top);

        private double Left => Millimeters(_document.Style.Margin.Left);

        private double Right => _width - Millimeters(_document.Style.Margin.Right);

        internal byte[] Render()
        {
            foreach (var page in _document.Pages)
            {
                NewPage(page.Orientation);
                foreach (var control in page.Controls)
                    Draw(control);
            }
            return _builder.Build();
        }

        private void NewPage(PageOrientation orientation)
        {
            _page = _builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4, orientation == PageOrientation.Portrait);
            _width = _page.PageSize.Width;
            _height = _page.PageSize.Height;
            _y = _height - Margin;
        }

        private void Draw(Control control)
        {
            switch (control)
            {
                case ImageControl image:
                    DrawImage(image);
                    break;
                case Table table:
                    DrawTable(table);
                    break;
                case TextBlock text:
                    _y -= Millimeters(text.Style.Margin.Top);
                    DrawText(text);
                    _y -= Millimeters(text.Style.Margin.Bottom);
                    break;
                default:
                    DrawPanel(control);
                    break;
            }
        }

        /// <summary>
        /// A panel with a position stands apart from the flow; one without flows like its children.
        /// </summary>
        private void DrawPanel(Control panel)
        {
            var position = panel.Style.Position;
            if (position.Top == null)
            {
                foreach (var child in panel.Controls)
                    Draw(child);
                return;
            }

            var flow = _y;
            var right = _width - Millimeters(position.Right ?? 0);
            var left = panel.Style.Width.HasValue ? Math.Max(0, right - Millimeters(panel.Style.Width.Value)) : Left;
            _y = _height - Millimeters(position.Top.Value);
            foreach (var child in panel.Controls.OfType<TextBlock>())
                DrawLine(child, Merge(child.Style, panel.Style), left, right);
            _y = flow;
        }

        private void DrawImage(ImageControl image)
        {
            var width = Millimeters(image.Style.Width ?? 25);
            var height = width * PngHeight(image.Png) / Math.Max(1, PngWidth(image.Png));
            Break(height);
            var left = Align(image.Style.HorizontalAlign, Left, Right, width);
            _page.AddPng(image.Png, new PdfRectangle(left, _y - height, left + width, _y));
            _y -= height;
        }

        private void DrawTable(Table table)
        {
            _y -= Millimeters(table.Style.Margin.Top);
            var columns = Math.Max(table.Header.Cells.Count, table.Rows.Select(i => i.Cells.Count).DefaultIfEmpty(0).Max());
            DrawRow(table.Header, table.Header.Style, columns);
            for (var i = 0; i < table.Rows.Count; i++)
                DrawRow(table.Rows[i], Merge(table.Rows[i].Style, i % 2 == 0 ? table.RowStyle : table.AlternatingRowStyle), columns);
            _y -= Millimeters(table.Style.Margin.Bottom);
        }

        /// <summary>
        /// The first column takes half the width, the others share the rest.
        /// </summary>
        private void DrawRow(TableRow row, Style style, int columns)
        {
            var size = FontSize(style);
            var padding = Millimeters(style.Padding.Top);
            var height = size * LineSpacing + 2 * padding;
            Break(height);
            PaintBackground(style.BackgroundColor, height);
            if (style.Border.Top.Width > 0)
                _page.DrawLine(new PdfPoint(Left, _y), new PdfPoint(Right, _y), style.Border.Top.Width);

            var first = columns > 1 ? (Right - Left) / 2 : Right - Left;
            var other = columns > 1 ? (Right - Left - first) / (columns - 1) : 0;
            var top = _y;
            for (var i = 0; i < row.Cells.Count; i++)
            {
                var left = i == 0 ? Left : Left + first + (i - 1) * other;
                var right = i == 0 ? Left + first : left + other;
                _y = top - padding;
                DrawLine(row.Cells[i], Merge(row.Cells[i].Style, style), left + 2, right - 2);
            }
            _y = top - height;
        }

        /// <summary>
        /// A text block in the flow; its background colour, where set, is painted behind its line and padding.
        /// </summary>
        private void DrawText(TextBlock text)
        {
            var padding = Millimeters(text.Style.Padding.Top);
            var height = FontSize(text.Style) * LineSpacing + 2 * padding;
            Break(height);
            PaintBackground(text.Style.BackgroundColor, height);
            _y -= padding;
            DrawLine(text, text.Style, Left + Millimeters(text.Style.Padding.Left), Right - Millimeters(text.Style.Padding.Right));
            _y -= padding;
        }

        /// <summary>
        /// Fills the width between the margins from the current line down by the given height, where a colour is set.
        /// </summary>
        private void PaintBackground(string color, double height)
        {
            if (color == null)
                return;
            SetColor(color);
            _page.DrawRectangle(new PdfPoint(Left, _y - height), Right - Left, height, 0, true);
            _page.ResetColor();
        }

        private void DrawLine(TextBlock block, Style style, double left, double right)
        {
            var size = FontSize(style);
            Break(size * LineSpacing);
            var font = style.Font.FontStyle == FontStyle.Bold ? _bold : _regular;
            var text = Printable(block.Text ?? string.Empty, font);
            var width = _page.MeasureText(text, size, new PdfPoint(0, 0), font).Select(i => i.EndBaseLine.X).DefaultIfEmpty(0).Max();
            var x = Align(style.HorizontalAlign, left, right, width);
            SetColor(style.Font.Color ?? "#000000");
            _page.AddText(text, size, new PdfPoint(x, _y - size), font);
            _page.ResetColor();
            _y -= size * LineSpacing;
        }

        private static double Align(HorizontalAlign? align, double left, double right, double width)
        {
            switch (align)
            {
                case HorizontalAlign.Right:
                    return right - width;
                case HorizontalAlign.Center:
                    return left + (right - left - width) / 2;
                default:
                    return left;
            }
        }

        private void Break(double height)
        {
            if (_y - height < Margin)
                NewPage(PageOrientation.Portrait);
        }

        private double FontSize(Style style)
        {
            return style.Font.Size ?? _document.Style.Font.Size ?? 10;
        }

        /// <summary>
        /// The control's own style, filling in what it leaves unset from the outer style.
        /// </summary>
        private static Style Merge(Style own, Style outer)
        {
            var style = new Style();
            var size = own.Font.Size ?? outer.Font.Size;
            if (size.HasValue)
                style.Font.SetSize(size.Value);
            var fontStyle = own.Font.FontStyle ?? outer.Font.FontStyle;
            if (fontStyle.HasValue)
                style.Font.SetStyle(fontStyle.Value);
            style.Font.SetColor(own.Font.Color ?? outer.Font.Color);
            style.SetBackgroundColor(own.BackgroundColor ?? outer.BackgroundColor);
            var align = own.HorizontalAlign ?? outer.HorizontalAlign;
            if (align.HasValue)
                style.SetHorizontalAlign(align.Value);
            style.Padding.FromMillimeter(outer.Padding.Left, outer.Padding.Right, Math.Max(own.Padding.Top, outer.Padding.Top), outer.Padding.Bottom);
            style.Border.Top.FromPoints(Math.Max(own.Border.Top.Width, outer.Border.Top.Width));
            return style;
        }

        private string Printable(string text, PdfDocumentBuilder.AddedFont font)
        {
            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (!_printable.TryGetValue(chars[i], out var printable))
                {
                    try
                    {
                        _page.MeasureText(chars[i].ToString(), 10, new PdfPoint(0, 0), font);
                        printable = true;
                    }
                    catch (InvalidOperationException)
                    {
                        printable = false;
                    }
                    _printable[chars[i]] = printable;
                }
                if (!printable)
                    chars[i] = '?';
            }
            return new string(chars);
        }

        private void SetColor(string color)
        {
            var value = Convert.ToInt32(color.TrimStart('#'), 16);
            _page.SetTextAndFillColor((byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        private static double Millimeters(float value)
        {
            return value * PointsPerMillimeter;
        }

        private static int PngWidth(byte[] png)
        {
            return png.Length >= 24 ? (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19] : 1;
        }

        private static int PngHeight(byte[] png)
        {
            return png.Length >= 24 ? (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23] : 1;
        }
    }
}
