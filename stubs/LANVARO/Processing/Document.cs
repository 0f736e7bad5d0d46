// Stand-in for the platform's document renderer: a small page layout that hands the drawing on to
// PdfPig's document builder, with its standard fonts.
using System;
using System.Collections.Generic;
using System.IO;
using CALRIBEX.LANVARO.Processing.Document.Controls;

namespace CALRIBEX.LANVARO.Processing.Document
{
    public enum PageSize
    {
        A4
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum FontStyle
    {
        Regular,
        Bold
    }

    public enum HorizontalAlign
    {
        Left,
        Center,
        Right
    }

    public class Document
    {
        private readonly PageSize _size;
        private readonly PageOrientation _orientation;

        public Document(PageSize size, PageOrientation orientation)
        {
            _size = size;
            _orientation = orientation;
        }

        public Style Style { get; } = new Style();

        public IList<DocumentPage> Pages { get; } = new List<DocumentPage>();

        public DocumentPage AddPage()
        {
            return AddPage(_size, _orientation);
        }

        public DocumentPage AddPage(PageSize size, PageOrientation orientation)
        {
            var page = new DocumentPage(size, orientation);
            Pages.Add(page);
            return page;
        }

        /// <summary>
        /// Writes the document as a PDF.
        /// </summary>
        public void Render(Stream stream)
        {
            var bytes = new PdfRenderer(this).Render();
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class DocumentPage : Control
    {
        internal DocumentPage(PageSize size, PageOrientation orientation)
        {
            Size = size;
            Orientation = orientation;
        }

        public PageSize Size { get; }

        public PageOrientation Orientation { get; }
    }

    public class Style
    {
        public Spacing Margin { get; } = new Spacing();

        public Spacing Padding { get; } = new Spacing();

        public Font Font { get; } = new Font();

        public Border Border { get; } = new Border();

        public Position Position { get; } = new Position();

        public string BackgroundColor { get; private set; }

        public HorizontalAlign? HorizontalAlign { get; private set; }

        /// <summary>
        /// Width in millimetres, if set.
        /// </summary>
        public float? Width { get; private set; }

        public void SetBackgroundColor(string color)
        {
            BackgroundColor = color;
        }

        public void SetHorizontalAlign(HorizontalAlign align)
        {
            HorizontalAlign = align;
        }

        public void SetWidthFromMillimeter(float width)
        {
            Width = width;
        }
    }

    /// <summary>
    /// Space around a control, in millimetres.
    /// </summary>
    public class Spacing
    {
        public float Left { get; private set; }

        public float Right { get; private set; }

        public float Top { get; private set; }

        public float Bottom { get; private set; }

        public void FromMillimeter(float all)
        {
            FromMillimeter(all, all, all, all);
        }

        public void FromMillimeter(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }
    }

    public class Font
    {
        public float? Size { get; private set; }

        public FontStyle? FontStyle { get; private set; }

        public string Color { get; private set; }

        public void SetSize(float size)
        {
            Size = size;
        }

        public void SetStyle(FontStyle style)
        {
            FontStyle = style;
        }

        public void SetColor(string color)
        {
            Color = color;
        }
    }

    public class Border
    {
        public BorderLine Top { get; } = new BorderLine();
    }

    public class BorderLine
    {
        /// <summary>
        /// Line width in points; zero draws no line.
        /// </summary>
        public float Width { get; private set; }

        public void FromPoints(float width)
        {
            Width = width;
        }
    }

    /// <summary>
    /// An absolute place on the page, from its right and top edges, in millimetres.
    /// </summary>
    public class Position
    {
        public float? Right { get; private set; }

        public float? Top { get; private set; }

        public void SetRightTopFromMillimeter(float right, float top)
        {
            Right = right;
            Top = top;
        }
    }
}

namespace CALRIBEX.LANVARO.Processing.Document.Controls
{
    public class Control
    {
        public IList<Control> Controls { get; } = new List<Control>();

        public Style Style { get; } = new Style();
    }

    public class Panel : Control
    {
    }

    public class TextBlock : Control
    {
        public TextBlock(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class ImageControl : Control
    {
        public ImageControl(byte[] png)
        {
            Png = png;
        }

        public byte[] Png { get; }
    }

    public class Table : Control
    {
        public TableRow Header { get; } = new TableRow();

        public IList<TableRow> Rows { get; } = new List<TableRow>();

        public Style RowStyle { get; } = new Style();

        public Style AlternatingRowStyle { get; } = new Style();

        public TableRow AddRow()
        {
            var row = new TableRow();
            Rows.Add(row);
            return row;
        }
    }

    public class TableRow : Control
    {
        public IList<TableCell> Cells { get; } = new List<TableCell>();

        public TableCell AddCell(string text)
        {
            var cell = new TableCell(text);
            Cells.Add(cell);
            return cell;
        }

        public TableCell AddHeader(string text)
        {
            return AddCell(text);
        }
    }

    public class TableCell : TextBlock
    {
        public TableCell(string text) : base(text)
        {
        }
    }
}
