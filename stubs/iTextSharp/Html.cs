// Stand-in for iTextSharp 5 (iTextSharp.text.html.simpleparser): HTMLWorker reads the
// templates' HTML (text, b/strong, br, p/div, entities such as &nbsp;) with HtmlAgilityPack into paragraphs.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace iTextSharp.text.html.simpleparser
{
    public class HTMLWorker
    {
        /// <summary>
        /// In this stub the style argument is ignored and only b, strong, br, p and div have any
        /// effect, with all text in Helvetica 12. iTextSharp's HTMLWorker applies the given
        /// StyleSheet and also handles tags such as i, u, lists and tables.
        /// </summary>
        public static List<IElement> ParseToList(TextReader reader, object style)
        {
            HtmlDocument html = new HtmlDocument();
            html.Load(reader);
            List<IElement> lista = new List<IElement>();
            Paragraph paragrafo = new Paragraph();
            percorre(html.DocumentNode, false, lista, ref paragrafo);
            fecha(lista, ref paragrafo);
            return lista;
        }

        static void percorre(HtmlNode node, bool negrito, List<IElement> lista, ref Paragraph paragrafo)
        {
            foreach (HtmlNode filho in node.ChildNodes)
            {
                string nome = filho.Name.ToLowerInvariant();
                if (filho.NodeType == HtmlNodeType.Text)
                {
                    string texto = Regex.Replace(HtmlEntity.DeEntitize(filho.InnerText).Replace('\u00A0', '\u0001'), @"\s+", " ").Replace('\u0001', '\u00A0');
                    if (texto.Length > 0)
                    {
                        paragrafo.Add(texto, new Font(Font.FontFamily.HELVETICA, 12, negrito ? Font.BOLD : Font.NORMAL, BaseColor.BLACK));
                    }
                }
                else if (nome == "br")
                {
                    paragrafo.Add("\n", new Font(Font.FontFamily.HELVETICA, 12, Font.NORMAL, BaseColor.BLACK));
                }
                else if (nome == "p" || nome == "div")
                {
                    fecha(lista, ref paragrafo);
                    percorre(filho, negrito, lista, ref paragrafo);
                    fecha(lista, ref paragrafo);
                }
                else
                {
                    percorre(filho, negrito || nome == "b" || nome == "strong", lista, ref paragrafo);
                }
            }
        }

        static void fecha(List<IElement> lista, ref Paragraph paragrafo)
        {
            if (paragrafo.Pedacos.Count > 0)
            {
                lista.Add(paragrafo);
            }
            paragrafo = new Paragraph();
        }
    }
}
