// Replacement for the QuestPDF library (not served by the package registry here): only the members
// that Welnovel calls, with the layout and the PDF writing handed to MigraDocCore.Rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MigraDocument = MigraDocCore.DocumentObjectModel.Document;

namespace QuestPDF.Fluent
{
    public class Document
    {
        private readonly List<PageDescriptor> _pages = new List<PageDescriptor>();

        public static Document Create(Action<Document> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            _pages.Add(page);
        }

        public void GeneratePdf(string filePath)
        {
            if (Settings.License == null)
                throw new InvalidOperationException("QuestPDF: set QuestPDF.Settings.License before generating a document.");

            var document = new MigraDocument();
            foreach (var page in _pages)
                page.Render(document);

            var renderer = new PdfDocumentRenderer(true) { Document = document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(filePath);
        }
    }

    public class PageDescriptor
    {
        // Fonts the machine has; the PDF writer embeds them.
        private const string FontName = "DejaVu Sans";
        private PageSize _size = PageSizes.A4;
        private float _margin;
        private readonly TextStyle _textStyle = new TextStyle();
        private readonly Container _header = new Container();
        private readonly Container _content = new Container();
        private readonly Container _footer = new Container();

        public void Size(PageSize size) => _size = size;
        public void Margin(float value) => _margin = value;
        /// <summary>
        /// QuestPDF's TextStyle methods return new styles, and it uses the style the handler
        /// returns. This stub ignores that return value and keeps only the changes made to its own
        /// mutable TextStyle, so only a font size set through the handler takes effect.
        /// </summary>
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => handler(_textStyle);
        public Container Header() => _header;
        public Container Content() => _content;
        public Container Footer() => _footer;

        internal void Render(MigraDocument document)
        {
            // The Normal style belongs to the whole MigraDoc document. With several pages, the
            // last page rendered sets the font and size for all of them, whereas QuestPDF gives
            // each page its own default text style.
            var normal = document.Styles[StyleNames.Normal];
            normal.Font.Name = FontName;
            normal.Font.Size = _textStyle.Size ?? 12;

            var section = document.AddSection();
            var setup = section.PageSetup;
            setup.PageWidth = Unit.FromPoint(_size.Width);
            setup.PageHeight = Unit.FromPoint(_size.Height);
            setup.LeftMargin = setup.RightMargin = Unit.FromPoint(_margin);
            setup.HeaderDistance = setup.FooterDistance = Unit.FromPoint(_margin);
            // The header and footer sit inside the margin, as the body does; the body starts
            // below the header and ends above the footer.
            setup.TopMargin = Unit.FromPoint(_margin + _header.Height(normal.Font.Size.Point));
            setup.BottomMargin = Unit.FromPoint(_margin + _footer.Height(normal.Font.Size.Point));

            _header.Render(section.Headers.Primary.Elements);
            _content.Render(section.Elements, _size.Width - 2 * _margin);
            _footer.Render(section.Footers.Primary.Elements);
        }
    }

    /// <summary>
    /// One slot of the layout: its text, column or table, with the alignment, padding, borders and
    /// column span set on it.
    /// </summary>
    public class Container
    {
        private ParagraphAlignment _alignment = ParagraphAlignment.Left;
        private float _paddingTop;
        private TextSpanDescriptor _text;
        private TextDescriptor _textContent;
        private ColumnDescriptor _column;
        private TableDescriptor _table;
        internal float BorderTopWidth { get; private set; }
        internal float BorderBottomWidth { get; private set; }
        internal int Span { get; private set; } = 1;

        public Container AlignCenter() { _alignment = ParagraphAlignment.Center; return this; }
        public Container AlignRight() { _alignment = ParagraphAlignment.Right; return this; }
        public Container PaddingTop(float value) { _paddingTop = value; return this; }
        public Container BorderTop(float value) { BorderTopWidth = value; return this; }
        public Container BorderBottom(float value) { BorderBottomWidth = value; return this; }
        public Container ColumnSpan(int value) { Span = value; return this; }

        public TextSpanDescriptor Text(string text) => _text = new TextSpanDescriptor(text);

        public void Text(Action<TextDescriptor> handler)
        {
            _textContent = new TextDescriptor();
            handler(_textContent);
        }

        public void Column(Action<ColumnDescriptor> handler)
        {
            _column = new ColumnDescriptor();
            handler(_column);
        }

        public void Table(Action<TableDescriptor> handler)
        {
            _table = new TableDescriptor();
            handler(_table);
        }

        /// <summary>
        /// Points this slot takes down the page, for the header and footer that set the body's
        /// margins: a line a text at 1.2 times its size, plus paddings.
        /// </summary>
        internal float Height(double defaultSize)
        {
            // QuestPDF measures the laid-out header and footer, but this stub estimates them.
            // Wrapped text still counts as one line, and a table counts only its top padding.
            if (_column != null) return _column.Items.Sum(item => item.Height(defaultSize));
            var size = _text?.Size ?? (float)defaultSize;
            return _paddingTop + (_text != null || _textContent != null ? size * 1.2f : 0);
        }

        /// <summary>
        /// Only one kind of content is drawn, chosen in the order column, table, text. Alignment
        /// and top padding reach only text paragraphs, and borders reach only table cells, whereas
        /// QuestPDF applies them to whatever the container holds.
        /// </summary>
        internal void Render(DocumentElements target, float width = 0)
        {
            if (_column != null)
            {
                foreach (var item in _column.Items)
                    item.Render(target, width);
            }
            else if (_table != null)
            {
                _table.Render(target.AddTable(), width);
            }
            else if (_text != null || _textContent != null)
            {
                var paragraph = target.AddParagraph();
                paragraph.Format.Alignment = _alignment;
                paragraph.Format.SpaceBefore = Unit.FromPoint(_paddingTop);
                if (_text != null)
                {
                    var formatted = paragraph.AddFormattedText(_text.Value ?? "");
                    if (_text.Size.HasValue) formatted.Font.Size = _text.Size.Value;
                    formatted.Font.Bold = _text.IsBold;
                }
                if (_textContent != null && _textContent.PageNumber)
                    paragraph.AddPageField();
            }
        }
    }

    public class TextSpanDescriptor
    {
        internal string Value { get; }
        internal float? Size { get; private set; }
        internal bool IsBold { get; private set; }

        internal TextSpanDescriptor(string value) => Value = value;

        public TextSpanDescriptor FontSize(float value) { Size = value; return this; }
        public TextSpanDescriptor Bold() { IsBold = true; return this; }
    }

    public class TextDescriptor
    {
        internal bool PageNumber { get; private set; }

        public void CurrentPageNumber() => PageNumber = true;
    }

    public class ColumnDescriptor
    {
        internal List<Container> Items { get; } = new List<Container>();

        public Container Item()
        {
            var item = new Container();
            Items.Add(item);
            return item;
        }
    }

    public class TableCellDescriptor
    {
        internal List<Container> Cells { get; } = new List<Container>();

        public Container Cell()
        {
            var cell = new Container();
            Cells.Add(cell);
            return cell;
        }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal List<float> RelativeWidths { get; } = new List<float>();

        public void RelativeColumn(float width = 1) => RelativeWidths.Add(width);
    }

    public class TableDescriptor : TableCellDescriptor
    {
        private readonly TableColumnsDefinitionDescriptor _columns = new TableColumnsDefinitionDescriptor();
        private readonly TableCellDescriptor _header = new TableCellDescriptor();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(_columns);
        public void Header(Action<TableCellDescriptor> handler) => handler(_header);

        internal void Render(MigraDocCore.DocumentObjectModel.Tables.Table table, float width)
        {
            float total = _columns.RelativeWidths.Sum();
            foreach (var relative in _columns.RelativeWidths)
                table.AddColumn(Unit.FromPoint(width * relative / total));

            // The header rows repeat at the top of every page the table flows onto.
            AddRows(table, _header.Cells, true);
            AddRows(table, Cells, false);
        }

        private void AddRows(MigraDocCore.DocumentObjectModel.Tables.Table table, List<Container> cells, bool heading)
        {
            int columns = _columns.RelativeWidths.Count;
            MigraDocCore.DocumentObjectModel.Tables.Row row = null;
            int column = columns;
            foreach (var cell in cells)
            {
                if (column >= columns)
                {
                    row = table.AddRow();
                    row.HeadingFormat = heading;
                    column = 0;
                }
                var target = row.Cells[column];
                if (cell.Span > 1) target.MergeRight = cell.Span - 1;
                if (cell.BorderTopWidth > 0) target.Borders.Top.Width = Unit.FromPoint(cell.BorderTopWidth);
                if (cell.BorderBottomWidth > 0) target.Borders.Bottom.Width = Unit.FromPoint(cell.BorderBottomWidth);
                cell.Render(target.Elements);
                column += cell.Span;
            }
        }
    }
}
