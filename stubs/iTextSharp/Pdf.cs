// Stand-in for iTextSharp 5 (iTextSharp.text.pdf): only the members that JallaNix calls,
// drawn with PdfSharpCore. Coordinates are PDF points from the page's bottom left, as in iText.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;

namespace iTextSharp.text.pdf
{
    public class PdfPageEventHelper
    {
        public virtual void OnEndPage(PdfWriter writer, Document document)
        {
        }
    }

    public class PdfWriter
    {
        readonly Document document;

        PdfWriter(Document document)
        {
            this.document = document;
        }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            PdfWriter writer = new PdfWriter(document);
            document.Writer = writer;
            document.Stream = os;
            return writer;
        }

        public PdfPageEventHelper PageEvent { get; set; }

        /// <summary>
        /// Each read builds a new PdfContentByte, so a font or fill colour set through one read is
        /// lost on the next. iText returns the writer's single content object, whose state carries
        /// over.
        /// </summary>
        public PdfContentByte DirectContent { get { return new PdfContentByte(document); } }

        public int PageNumber { get { return document.PageNumber; } }

        public void SetMargins(float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            document.MargemEsquerda = marginLeft;
            document.MargemDireita = marginRight;
            document.MargemTopo = marginTop;
            document.MargemFundo = marginBottom;
        }
    }

    public class BaseFont
    {
        public const string HELVETICA = "Helvetica";
        public const string CP1252 = "Cp1252";
        public const bool NOT_EMBEDDED = false;
        public const int FONT_TYPE_TT = 1;

        /// <summary>
        /// All three arguments are ignored and an empty font is always returned. iText loads the
        /// named font and throws for one it cannot load.
        /// </summary>
        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont();
        }

        public int FontType { get; set; }
    }

    public class PdfContentByte
    {
        readonly Document document;
        XFont fonte;
        XBrush cor = XBrushes.Black;

        internal PdfContentByte(Document document)
        {
            this.document = document;
        }

        public void SetColorFill(BaseColor color)
        {
            cor = new XSolidBrush(color.Color);
        }

        /// <summary>
        /// The given base font is ignored and Helvetica is always used; iText uses the font passed
        /// in.
        /// </summary>
        public void SetFontAndSize(BaseFont bf, float size)
        {
            fonte = new XFont(Font.Helvetica, size, XFontStyle.Regular);
        }

        /// <summary>
        /// Empty here; iText writes the operator that opens a text block.
        /// </summary>
        public void BeginText()
        {
        }

        /// <summary>
        /// Empty here; iText writes the operator that closes the text block.
        /// </summary>
        public void EndText()
        {
        }

        public void ShowTextAligned(int alignment, string text, float x, float y, float rotation)
        {
            XGraphics g = document.Graphics;
            double largura = g.MeasureString(text, fonte).Width;
            double desvio = alignment == Element.ALIGN_CENTER ? largura / 2 : alignment == Element.ALIGN_RIGHT ? largura : 0;
            XPoint ponto = new XPoint(x, document.PageSize.Height - y);
            XGraphicsState estado = g.Save();
            g.RotateAtTransform(-rotation, ponto);
            g.DrawString(text, fonte, cor, ponto.X - desvio, ponto.Y, XStringFormats.BaseLineLeft);
            g.Restore(estado);
        }
    }

    public class PdfPCell : Rectangle
    {
        internal readonly Phrase Phrase;

        public PdfPCell(Phrase phrase) : base(0, 0)
        {
            Phrase = phrase;
            Border = BOX;
        }

        public int Border { get; set; }
        public int HorizontalAlignment { get; set; }
    }

    public class PdfPTable : IElement
    {
        const double Padding = 2;
        readonly float[] relativeWidths;
        readonly List<PdfPCell> cells = new List<PdfPCell>();

        public PdfPTable(float[] relativeWidths)
        {
            this.relativeWidths = relativeWidths;
            WidthPercentage = 80;
        }

        public float WidthPercentage { get; set; }

        public void AddCell(PdfPCell cell)
        {
            cells.Add(cell);
        }

        internal void Desenha(Document document, double larguraDisponivel)
        {
            double total = 0;
            foreach (float w in relativeWidths)
            {
                total += w;
            }
            double largura = larguraDisponivel * WidthPercentage / 100;
            double x0 = document.MargemEsquerda + (larguraDisponivel - largura) / 2;
            int colunas = relativeWidths.Length;
            double[] largurasCelula = new double[colunas];
            for (int c = 0; c < colunas; c++)
            {
                largurasCelula[c] = largura * relativeWidths[c] / total;
            }
            XPen pen = new XPen(XColors.Black, 0.5);
            for (int inicio = 0; inicio + colunas <= cells.Count; inicio += colunas)
            {
                List<List<Tuple<string, Font, double>>>[] linhas = new List<List<Tuple<string, Font, double>>>[colunas];
                double[] leadings = new double[colunas];
                double altura = 0;
                for (int c = 0; c < colunas; c++)
                {
                    linhas[c] = cells[inicio + c].Phrase.Linhas(largurasCelula[c] - 2 * Padding, 1, out leadings[c]);
                    altura = Math.Max(altura, linhas[c].Count * leadings[c] + 2 * Padding);
                }
                document.QuebraSeNecessario(altura);
                XGraphics g = document.Graphics;
                double x = x0;
                for (int c = 0; c < colunas; c++)
                {
                    PdfPCell cell = cells[inicio + c];
                    double larguraCelula = largurasCelula[c];
                    double y = document.Y + Padding;
                    foreach (List<Tuple<string, Font, double>> linha in linhas[c])
                    {
                        double livre = larguraCelula - 2 * Padding - Phrase.Largura(linha);
                        double desvio = cell.HorizontalAlignment == Element.ALIGN_CENTER ? livre / 2 : cell.HorizontalAlignment == Element.ALIGN_RIGHT ? livre : 0;
                        Documento.DesenhaLinha(g, linha, x + Padding + desvio, y + leadings[c] * 0.8);
                        y += leadings[c];
                    }
                    double topo = document.Y, fundo = document.Y + altura;
                    if ((cell.Border & Rectangle.TOP_BORDER) != 0) g.DrawLine(pen, x, topo, x + larguraCelula, topo);
                    if ((cell.Border & Rectangle.BOTTOM_BORDER) != 0) g.DrawLine(pen, x, fundo, x + larguraCelula, fundo);
                    if ((cell.Border & Rectangle.LEFT_BORDER) != 0) g.DrawLine(pen, x, topo, x, fundo);
                    if ((cell.Border & Rectangle.RIGHT_BORDER) != 0) g.DrawLine(pen, x + larguraCelula, topo, x + larguraCelula, fundo);
                    x += larguraCelula;
                }
                document.Y += altura;
            }
        }
    }
}
