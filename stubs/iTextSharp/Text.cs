// Stand-in for iTextSharp 5 (iTextSharp.text), which no registry here serves.
// Only the members that JallaNix calls; pages, paragraphs and tables are laid out here
// and drawn with PdfSharpCore (Helvetica drawn as Liberation Sans).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using iTextSharp.text.pdf;

namespace iTextSharp.text
{
    public interface IElement
    {
    }

    public class Element
    {
        public const int ALIGN_LEFT = 0;
        public const int ALIGN_CENTER = 1;
        public const int ALIGN_RIGHT = 2;
    }

    public class Rectangle : Element
    {
        public const int NO_BORDER = 0;
        public const int TOP_BORDER = 1;
        public const int BOTTOM_BORDER = 2;
        public const int LEFT_BORDER = 4;
        public const int RIGHT_BORDER = 8;
        internal const int BOX = 15;

        internal Rectangle(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; private set; }
        public float Height { get; private set; }
    }

    public class BaseColor
    {
        public static readonly BaseColor BLACK = new BaseColor(XColors.Black);

        internal BaseColor(XColor color)
        {
            Color = color;
        }

        internal XColor Color { get; private set; }
    }

    public class Font
    {
        public enum FontFamily { HELVETICA }

        public const int NORMAL = 0;
        public const int BOLD = 1;

        internal const string Helvetica = "Liberation Sans";

        public Font(FontFamily family, float size, int style, BaseColor color)
        {
            Size = size;
            // Only the BOLD bit of style is read. iText also applies ITALIC, UNDERLINE and
            // STRIKETHRU, which are dropped here.
            XFont = new XFont(Helvetica, size, (style & BOLD) != 0 ? XFontStyle.Bold : XFontStyle.Regular);
            Color = color;
        }

        internal float Size { get; private set; }
        internal XFont XFont { get; private set; }
        internal BaseColor Color { get; private set; }
    }

    public class Phrase : IElement
    {
        internal readonly List<KeyValuePair<string, Font>> Pedacos = new List<KeyValuePair<string, Font>>();

        public Phrase(string text, Font font)
        {
            Pedacos.Add(new KeyValuePair<string, Font>(text ?? string.Empty, font));
        }

        internal Phrase()
        {
        }

        // Lines of (text, font, x offset) that fit in width; "\n" breaks a line. The leading is
        // the largest font size times fatorLeading (1.5 for paragraphs, 1 in table cells, as in iText).
        internal List<List<Tuple<string, Font, double>>> Linhas(double width, double fatorLeading, out double leading)
        {
            List<List<Tuple<string, Font, double>>> linhas = new List<List<Tuple<string, Font, double>>>();
            List<Tuple<string, Font, double>> linha = new List<Tuple<string, Font, double>>();
            linhas.Add(linha);
            double x = 0;
            leading = 0;
            foreach (KeyValuePair<string, Font> pedaco in Pedacos)
            {
                leading = Math.Max(leading, pedaco.Value.Size * fatorLeading);
                string[] partes = pedaco.Key.Split('\n');
                for (int i = 0; i < partes.Length; i++)
                {
                    if (i > 0)
                    {
                        linha = new List<Tuple<string, Font, double>>();
                        linhas.Add(linha);
                        x = 0;
                    }
                    string[] palavras = partes[i].Split(' ');
                    for (int j = 0; j < palavras.Length; j++)
                    {
                        string texto = j < palavras.Length - 1 ? palavras[j] + " " : palavras[j];
                        if (texto.Length == 0)
                        {
                            continue;
                        }
                        double w = Documento.Medida.MeasureString(texto, pedaco.Value.XFont).Width;
                        if (x > 0 && x + Documento.Medida.MeasureString(palavras[j], pedaco.Value.XFont).Width > width)
                        {
                            linha = new List<Tuple<string, Font, double>>();
                            linhas.Add(linha);
                            x = 0;
                        }
                        linha.Add(Tuple.Create(texto, pedaco.Value, x));
                        x += w;
                    }
                }
            }
            return linhas;
        }

        internal static double Largura(List<Tuple<string, Font, double>> linha)
        {
            if (linha.Count == 0)
            {
                return 0;
            }
            Tuple<string, Font, double> ultimo = linha[linha.Count - 1];
            return ultimo.Item3 + Documento.Medida.MeasureString(ultimo.Item1.TrimEnd(' '), ultimo.Item2.XFont).Width;
        }
    }

    internal class Paragraph : Phrase
    {
        internal void Add(string text, Font font)
        {
            Pedacos.Add(new KeyValuePair<string, Font>(text, font));
        }
    }

    public class Document
    {
        PdfDocument pdf;
        XGraphics gfx;
        bool paginaUsada;
        internal PdfWriter Writer;
        internal Stream Stream;
        internal double Y;
        internal double MargemEsquerda = 36, MargemDireita = 36, MargemTopo = 36, MargemFundo = 36;

        public Document()
        {
            PageSize = new Rectangle(595, 842);
        }

        public Rectangle PageSize { get; private set; }

        internal int PageNumber { get { return pdf == null ? 0 : pdf.PageCount; } }

        internal XGraphics Graphics
        {
            get
            {
                if (gfx == null)
                {
                    throw new InvalidOperationException("The document is not open.");
                }
                paginaUsada = true;
                return gfx;
            }
        }

        internal double Fundo { get { return PageSize.Height - MargemFundo; } }

        public void Open()
        {
            pdf = new PdfDocument();
            novaPagina();
        }

        void novaPagina()
        {
            PdfPage page = pdf.AddPage();
            page.Width = PageSize.Width;
            page.Height = PageSize.Height;
            gfx = XGraphics.FromPdfPage(page);
            Y = MargemTopo;
            paginaUsada = false;
        }

        void fimPagina()
        {
            if (Writer != null && Writer.PageEvent != null)
            {
                Writer.PageEvent.OnEndPage(Writer, this);
            }
            gfx.Dispose();
            gfx = null;
        }

        public bool NewPage()
        {
            if (gfx == null || !paginaUsada)
            {
                return false;
            }
            fimPagina();
            novaPagina();
            return true;
        }

        internal void QuebraSeNecessario(double altura)
        {
            if (Y + altura > Fundo && Y > MargemTopo)
            {
                NewPage();
            }
        }

        public bool Add(IElement element)
        {
            XGraphics g = Graphics;
            double largura = PageSize.Width - MargemEsquerda - MargemDireita;
            if (element is PdfPTable)
            {
                ((PdfPTable)element).Desenha(this, largura);
                return true;
            }
            double leading;
            foreach (List<Tuple<string, Font, double>> linha in ((Phrase)element).Linhas(largura, 1.5, out leading))
            {
                QuebraSeNecessario(leading);
                Documento.DesenhaLinha(Graphics, linha, MargemEsquerda, Y + leading * 0.8);
                Y += leading;
            }
            return true;
        }

        public void Close()
        {
            if (gfx == null)
            {
                return;
            }
            if (!paginaUsada && pdf.PageCount > 1)
            {
                gfx.Dispose();
                pdf.Pages.RemoveAt(pdf.PageCount - 1);
            }
            else
            {
                fimPagina();
            }
            pdf.Save(Stream, true);
            pdf = null;
        }
    }

    internal static class Documento
    {
        internal static readonly XGraphics Medida = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);

        internal static void DesenhaLinha(XGraphics g, List<Tuple<string, Font, double>> linha, double x, double baseline)
        {
            foreach (Tuple<string, Font, double> palavra in linha)
            {
                g.DrawString(palavra.Item1, palavra.Item2.XFont, new XSolidBrush(palavra.Item2.Color.Color), x + palavra.Item3, baseline, XStringFormats.BaseLineLeft);
            }
        }
    }
}
