/*
 * Fills HTML letter templates with data from a PendingReport and adds the result to an iTextSharp
 * Document, and draws the AR form, the registered-mail listing and the parseR form for the same
 * reports. parse replaces every @name@ placeholder by plain string replacement. It then splits the
 * text around an optional @#name#@ marker, so that a debt table from ReportWrapper and Report can
 * be placed between the two halves. parseAR and parseR write at fixed page coordinates through the
 * PdfWriter's DirectContent, and parseARC builds two PdfPTables. No state is kept between calls;
 * the caller owns and opens the document and writer, and every method adds to whatever page is
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
using System.IO;

namespace JallaNix
{
    /// <summary>
    /// Has no fields, and every method works only on its arguments, so one instance can serve any
    /// number of reports.
    /// </summary>
    public class ModeloHelper
    {
        public ModeloHelper()
        {
        }

        public String parse(String template, PendingReport report, Document document, Boolean enviarEmail, Boolean enviarCarta, Boolean enviarCartaReg, Boolean enviarCartaRegAR)
        {
            // Split on '\n' alone leaves a trailing '\r' on lines of text that used "\r\n". Split
            // never returns an empty array, so index 0 always exists.
            String[] linhaCondominioMorada = report.Condominio.CondominioMorada.Split('\n');
            String[] linhaPagadorMorada = report.Pagador.PagadorMorada.Split('\n');
            // A non-empty billing address replaces the pagador's address for the whole letter.
            if (report.Pagador.PagadorMoradaFacturacao != null && report.Pagador.PagadorMoradaFacturacao.Length > 0) {
                linhaPagadorMorada = report.Pagador.PagadorMoradaFacturacao.Split('\n');
            }
            // The template is later parsed as HTML, so @space@ becomes a non-breaking space entity
            // rather than a plain space that could collapse.
            template = template.Replace("@space@", "&nbsp;");
            template = template.Replace("@cnome@", report.Condominio.CondominioNome);
            // Only the first two lines of the condominium address can reach the letter; @cmorada2@
            // is empty when there is no second line.
            template = template.Replace("@cmorada1@", linhaCondominioMorada[0].Length>0? linhaCondominioMorada[0]:"");
            template = template.Replace("@cmorada2@", linhaCondominioMorada.Length > 1 && linhaCondominioMorada[1].Length>0? linhaCondominioMorada[1]:"");
            // A blank procurador code addresses the letter to the pagador. Otherwise it is
            // addressed to the procurador's address, with an "a/c" line naming them.
            if (report.Procurador.ProcuradorCodigo.Trim().Length == 0)
            {
                String titCarta = String.Format("<b>{0}</b><br/>", report.Pagador.PagadorConjuge);
                // With pagador "A" and conjuge "B", @nome@ becomes "A ou " and @conjuge@ becomes
                // "<b>B</b><br/>", so the two read as one addressee across two lines. Without a
                // conjuge, @nome@ is just "A" and @conjuge@ is empty.
                String nmCarta = report.Pagador.PagadorConjuge.Length > 0 ? report.Pagador.PagadorNome + " ou " : report.Pagador.PagadorNome;
                template = template.Replace("@nome@", nmCarta);
                template = template.Replace("@conjuge@", report.Pagador.PagadorConjuge.Length > 0 ? titCarta : "");
                template = template.Replace("@morada1@", linhaPagadorMorada.Length>0 ? linhaPagadorMorada[0] : "");
                // The first address line goes to @morada1@, and formatMorada turns the remaining
                // lines into <br/>-separated HTML for @morada2@.
                template = template.Replace("@morada2@", formatMorada(linhaPagadorMorada));
            }
            else
            {
                // titCarta shows the conjuge and the a/c line. titCartaSocial formats only
                // argument {1}, so it carries just the "a/c" procurador line and is used when
                // there is no conjuge.
                String titCarta = String.Format("<b>{0}</b><br/><b>a/c {1} </b><br/>", report.Pagador.PagadorConjuge, report.Procurador.ProcuradorNome);
                String titCartaSocial = String.Format("<b>a/c {1}</b><br/>", report.Pagador.PagadorConjuge, report.Procurador.ProcuradorNome);
                // In this branch the procurador's address replaces the pagador's and the billing
                // address entirely.
                String[] linhaProcuradorMorada = report.Procurador.ProcuradorMorada.Split('\n');
                String nmCarta =
                report.Pagador.PagadorConjuge.Length > 0 ? report.Pagador.PagadorNome + " ou " : report.Pagador.PagadorNome;
                template = template.Replace("@nome@", nmCarta);
                template = template.Replace("@conjuge@", (report.Pagador.PagadorConjuge.Length>0?titCarta:titCartaSocial));
                template = template.Replace("@morada1@", linhaProcuradorMorada.Length > 0 ? linhaProcuradorMorada[0] : "");
                template = template.Replace("@morada2@", formatMorada(linhaProcuradorMorada));
            }
            template = template.Replace("@localizacao@", report.Localizacao);
            // The date is written as day-month-year with two-digit day and month and a four-digit
            // year, so day 5 and month 3 begin "05-03-".
            template = template.Replace("@data@", string.Format("{0:00}-{1:00}-{2:0000}", report.DataCarta.Day, report.DataCarta.Month, report.DataCarta.Year));
            template = template.Replace("@assunto@", report.Modelo.ModeloAssunto);
            template = template.Replace("@ata@", report.Acta);
            // When both registered flags are set, the plain registered text is applied first and
            // consumes every @registo@, so the AR text then finds nothing to replace. A null
            // CodigoRegisto gives an empty string in either case.
            if (enviarCartaReg || enviarCartaRegAR) {
                if (enviarCartaReg) {
                    template = template.Replace("@registo@", report.CodigoRegisto != null? string.Format("<b>Correio registado</b>: {0}", report.CodigoRegisto) : string.Empty);
                }
                if (enviarCartaRegAR) {
                    template = template.Replace("@registo@", report.CodigoRegisto != null? string.Format("<b>Correio registado com AR</b>: {0}", report.CodigoRegisto) : string.Empty);
                }
            } else if (enviarEmail) {
                String email = string.Empty;
                if (report.Procurador.ProcuradorEmail != null && report.Procurador.ProcuradorEmail.Trim().Length > 0)
                {
                    email = report.Procurador.ProcuradorEmail.Trim();
                    // ProcuradorEmail1 and ProcuradorEmail2 are trimmed without null checks, so
                    // they must be non-null. Each extra address is appended with ';' only when it
                    // is non-blank: "e1", "" and "e3" give "e1;e3".
                    if (report.Procurador.ProcuradorEmail1.Trim().Length > 0) {
                        email = email + ";" + report.Procurador.ProcuradorEmail1.Trim();
                    }
                    if (report.Procurador.ProcuradorEmail2.Trim().Length > 0) {
                        email = email + ";" + report.Procurador.ProcuradorEmail2.Trim();
                    }
                } else {
                    // The pagador fallback trims PagadorEmail directly, so it may be empty but not
                    // null; the result can then be "Email: " with nothing after it.
                    email = report.Pagador.PagadorEmail.Trim();
                    if (report.Pagador.PagadorEmail1.Trim().Length > 0) {
                        email = email + ";" + report.Pagador.PagadorEmail1.Trim();
                    }
                    if (report.Pagador.PagadorEmail2.Trim().Length > 0) {
                        email = email + ";" + report.Pagador.PagadorEmail2.Trim();
                    }
                }

                template = template.Replace("@registo@", string.Format("Email: {0}", email));
            } else {
                template = template.Replace("@registo@", string.Empty);
            }
            // Each model text fills the placeholder named by its code. CRLF becomes <br/> so that
            // line breaks survive the HTML parse. These replacements run after the fixed
            // placeholders, so a model text containing @v1@, @transf@ or @se-debito@ is still
            // substituted by the later steps.
            foreach (TextoModelo texto in report.Modelo.ModeloTextos)
            {
                String placeHolder = string.Format("@{0}@", texto.TextoCodigo);
                template = template.Replace(placeHolder, texto.TextoDescricao.Replace("\r\n", "<br/>"));
            }
            template = template.Replace("@v1@", report.Valor_1);
            // IndexOf returns -1 when "@#" is absent, which makes debitoTok1 equal 1, so the test
            // > 1 means the marker was found. For "abc@#deb#@xyz", "@#" is at 3 and debitoTok1 is
            // 5, the first character of the name.
            int debitoTok1 = template.IndexOf("@#", 0) + 2;
            if (debitoTok1 > 1)
            {
                // The text before the marker is parsed and added at once. This makes the PDF order
                // the head text, then the optional debt table, then the tail text.
                List<IElement> p = HTMLWorker.ParseToList(new StringReader(template.Substring(0, debitoTok1-2)), null);
                for (int k = 0; k < p.Count; k++) { document.Add(p[k]); }
                // Searches from the start for the first "#@". The test > 0 treats a miss (-1) as
                // no closing marker.
                int debitoTok2 = template.IndexOf("#@", 0);
                if (debitoTok2 > 0)
                {
                    // For "abc@#deb#@xyz", debitoTok2 is 8 and Substring(5, 3) gives the name
                    // "deb".
                    String fileName = template.Substring(debitoTok1, debitoTok2 - debitoTok1);
                    // Both period bounds are passed as year, month and day digits with no
                    // separators, for example year 7, month 3, day 5 gives "00070305".
                    String inicio = String.Format("{0:0000}{1:00}{2:00}", report.DebitoInicio.Year, report.DebitoInicio.Month, report.DebitoInicio.Day);
                    String fim = String.Format("{0:0000}{1:00}{2:00}", report.DebitoFim.Year, report.DebitoFim.Month, report.DebitoFim.Day);
                    if (report.IncluirDebitos)
                    {
                        ReportWrapper wrapper = new ReportWrapper();
                        // The debt report is fetched for this condominium, period and pagador and
                        // converted into a single element. A null element means nothing is
                        // inserted, and the payment and debt sentences are then cleared.
                        IElement element = new Report().convertXMLtoHTML(wrapper.retrieveReport(fileName, report.Condominio.CondominioCodigo, inicio, fim, report.Pagador.PagadorCodigo));
                        if (element != null)
                        {
                            document.Add(element);
                            // The transfer and debt sentences are filled only when a debt element
                            // was actually added. They therefore match what the reader sees.
                            template = template.Replace("@transf@", String.Format("Pagamento por transferência bancária para o NIB: {0} ({1})<br/>", report.Condominio.CondominioNIB, report.Condominio.CondominioBanco));
                            template = template.Replace("@se-debito@", "Aproveita-se a oportunidade para comunicar os valores em débito da fracção, sendo concedido o prazo de 10 dias para efectuar o pagamento ou contactar a administração<br/>");
                            // The two replacements may change the text's length before the marker,
                            // so the closing position is found again. The marker itself stays in
                            // the template, and the tail starts two characters after its "#@".
                            debitoTok2 = template.IndexOf("#@", 0);
                        }
                        else
                        {
                            template = template.Replace("@transf@", string.Empty);
                            template = template.Replace("@se-debito@", string.Empty);
                        }
                    } else {
                        // Without debts the whole marker is removed. debitoTok2 is moved back by
                        // the marker's length so that debitoTok2 + 2 lands where the marker used
                        // to end. For "abc@#deb#@xyz" the 7-character token leaves "abcxyz",
                        // debitoTok2 goes from 8 to 1, and the tail starts at 3, giving "xyz".
                        string token = String.Format("@#{0}#@", fileName);
                        template = template.Replace(token, string.Empty);
                        template = template.Replace("@transf@", string.Empty);
                        template = template.Replace("@se-debito@", string.Empty);
                        debitoTok2 -= token.Length;
                    }
                    // Everything from the computed start to the end of the template is parsed and
                    // appended after the head and any debt table.
                    p = HTMLWorker.ParseToList(new StringReader(template.Substring(debitoTok2+2, template.Length - debitoTok2 - 2)), null);
                    for (int k = 0; k < p.Count; k++) { document.Add(p[k]); }
                }
                else
                {
                    // An opening marker without a closing one clears the two sentences. Only the
                    // head text, which was added earlier, reaches the document.
                    template = template.Replace("@transf@", string.Empty);
                    template = template.Replace("@se-debito@", string.Empty);
                }
            } else {
                // Without any marker, the whole substituted template is parsed and added in one
                // go.
                template = template.Replace("@transf@", string.Empty);
                template = template.Replace("@se-debito@", string.Empty);
                List<IElement> p = HTMLWorker.ParseToList(new StringReader(template), null);
                for (int k = 0; k < p.Count; k++) { document.Add(p[k]); }
            }
            return template;
        }

        private string formatMorada(String[] linhaPagadorMorada)
        {
            String morada = string.Empty;
            for (int i = 1; i < linhaPagadorMorada.Length; i++)
            {
                String t = linhaPagadorMorada[i].Trim();
                if (t.Length > 0)
                {
                    morada = morada + t + "<br/>";
                }
            }
            return morada;
        }

        /// <summary>
        /// Draws the AR fields as absolute-positioned text on the current page. DirectContent
        /// coordinates are in points from the page's bottom-left corner. The last argument of
        /// ShowTextAligned is a rotation in degrees, so most fields here run vertically, and
        /// successive lines step along x instead of y.
        /// </summary>
        public void parseAR(PendingReport report, Document document, PdfWriter pdfwrt)
        {
            // Picks the addressee's address: a non-blank procurador address first, then a
            // non-empty billing address, then the pagador's own address. parseARC and parseR use
            // the same order.
            String[] memDestinatarioMorada = (report.Procurador.ProcuradorMorada != null && report.Procurador.ProcuradorMorada.Trim().Length > 0? 
                report.Procurador.ProcuradorMorada : 
                (report.Pagador.PagadorMoradaFacturacao != null  && report.Pagador.PagadorMoradaFacturacao.Length > 0 ? 
                    report.Pagador.PagadorMoradaFacturacao : 
                    report.Pagador.PagadorMorada)).Split('\n');

            String[] memEmpresaMorada = report.Empresa.EmpresaMorada.Split('\n');

            PdfContentByte cb = pdfwrt.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            // Sender block at 10 points, rotated 90 degrees: the company name and at most two
            // address lines, placed 20 points apart on x.
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 10f);
            cb.BeginText();
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Empresa.EmpresaNome, 305, 580, 90);
            if (memEmpresaMorada.Length > 0) cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memEmpresaMorada[0], 325, 580, 90);
            if (memEmpresaMorada.Length > 1) cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memEmpresaMorada[1], 345, 580, 90);
            cb.EndText();

            cb = pdfwrt.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            BaseFont bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            bf.FontType = BaseFont.FONT_TYPE_TT;
            // The addressee block uses 6 points, with bf's FontType set before use.
            cb.SetFontAndSize(bf, 6f);
            cb.BeginText();
            // The name line ends in " ou " when there is a conjuge. The next line carries the
            // conjuge, followed by "a/c" and the procurador when a procurador name is present.
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Pagador.PagadorConjuge.Length > 0 ? report.Pagador.PagadorNome + " ou " : report.Pagador.PagadorNome, 185, 250, 90);
            if (report.Procurador.ProcuradorNome.Trim().Length > 0)
            {
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Pagador.PagadorConjuge + " a/c " + report.Procurador.ProcuradorNome, 195, 250, 90);
            }
            else
            {
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Pagador.PagadorConjuge, 195, 250, 90);
            }
            // Addresses with more than three lines are packed tighter: up to six lines, 7 points
            // apart, from x 200, so five lines land at 200, 207, 214, 221 and 228. Shorter
            // addresses use 10-point spacing from x 205. Lines beyond six, or beyond three in the
            // short case, are not drawn.
            if (memDestinatarioMorada.Length > 3)
            {
                int posX = 200;
                int margin = 7;
                if (memDestinatarioMorada.Length > 0) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[0], posX, 250, 90); }
                if (memDestinatarioMorada.Length > 1) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[1], posX + margin, 250, 90); }
                if (memDestinatarioMorada.Length > 2) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[2], posX + margin * 2, 250, 90); }
                if (memDestinatarioMorada.Length > 3) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[3], posX + margin * 3, 250, 90); }
                if (memDestinatarioMorada.Length > 4) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[4], posX + margin * 4, 250, 90); }
                if (memDestinatarioMorada.Length > 5) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[5], posX + margin * 5, 250, 90); }
            }
            else
            {
                int posX = 205;
                int margin = 10;
                if (memDestinatarioMorada.Length > 0) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[0], posX, 250, 90); }
                if (memDestinatarioMorada.Length > 1) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[1], posX + margin, 250, 90); }
                if (memDestinatarioMorada.Length > 2) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[2], posX + margin * 2, 250, 90); }
            }
            // The condominium name is the only field in this block drawn without rotation.
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Condominio.CondominioNome, 265, 550, 0);

            // Inside the same text block the font goes back to 10 points for the registration
            // code, which is drawn rotated.
            bf = BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.HELVETICA, iTextSharp.text.pdf.BaseFont.CP1252, iTextSharp.text.pdf.BaseFont.NOT_EMBEDDED);
            cb.SetFontAndSize(bf, 10f);
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.CodigoRegisto, 235, 590, 90);
            cb.EndText();

            cb = pdfwrt.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            // A single 12-point "X" is drawn in its own text block at a fixed spot.
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 12f);
            cb.BeginText();
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, "X", 247, 253, 90);
            cb.EndText();
        }

        /// <summary>
        /// Builds one sheet listing every report in the list. It has a header table for the sender,
        /// followed by a table with one entry per addressee, its registration code and an "X" mark.
        /// All sender data comes from the first report.
        /// </summary>
        public void parseARC(List<PendingReport> list, Document document, PdfWriter pdfwrt)
        {
            // A null or empty list adds nothing to the document.
            if (list == null || list.Count == 0) {
                return;
            }
            // The condominium and acta are read only from list[0]; the other reports' condominiums
            // are never consulted.
            Condominio condominio = list[0].Condominio;
            String[] memCondominioMorada = condominio.CondominioMorada.Split('\n');

            // 300:80:90 are relative widths spread over the full page width. The table has three
            // columns, so every three AddCell calls form one row.
            List<float> widths = new List<float>();
            widths.Add(300);
            widths.Add(80);
            widths.Add(90);
            PdfPTable reportODTable = new PdfPTable(widths.ToArray());
            reportODTable.WidthPercentage = 100;

            PdfPCell cell = new PdfPCell(new Phrase("CORREIOS E TELECOMUNICAÇÕES DE PORTUGAL", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("N.C.: 0000000000", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            // Borders appear only on the third column. The top border on the first row, side
            // borders on the rows below, a top border on the "O Empregado" cell and a bottom
            // border on the last row draw a boxed area down the right-hand side.
            cell.Border = Rectangle.TOP_BORDER | Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);  

            cell = new PdfPCell(new Phrase("CORRESPONDÊNCIAS POSTAIS", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);  

            cell = new PdfPCell(new Phrase("Guia de Depósito para Registo Colectivo", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);  

            // Cells holding a single space act as spacer rows that keep a text line's height.
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 6, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);  

            // The acta number shown applies to the whole sheet and comes from the first report
            // only.
            cell = new PdfPCell(new Phrase("Envio de ata nº: " + list[0].Acta, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            cell = new PdfPCell(new Phrase("REMETENTE: ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(condominio.CondominioNome, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(memCondominioMorada.Length > 0 ? memCondominioMorada[0] : "", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("O Empregado", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.TOP_BORDER | Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            // Only the first two condominium address lines are printed; a missing second line
            // gives an empty cell.
            cell = new PdfPCell(new Phrase(memCondominioMorada.Length > 1 ? memCondominioMorada[1] : "", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; reportODTable.AddCell(cell);
            cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.BOTTOM_BORDER | Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER; reportODTable.AddCell(cell);

            document.Add(reportODTable);

            // The second table uses relative widths 350:90:90, with one header row and a fixed
            // block of rows per report.
            List<float> widths1 = new List<float>();
            widths1.Add(350);
            widths1.Add(90);
            widths1.Add(90);
            PdfPTable part2 = new PdfPTable(widths1.ToArray());
            part2.WidthPercentage = 100;

            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; part2.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; part2.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; part2.AddCell(cell);

            cell = new PdfPCell(new Phrase("Pessoa Colectiva nº " + condominio.CondominioNIF, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; part2.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; part2.AddCell(cell);
            cell = new PdfPCell(new Phrase(string.Empty, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = 0; part2.AddCell(cell);


            // The header row names the addressee, special-service and registration-number columns,
            // and bottom borders underline it.
            cell = new PdfPCell(new Phrase("DESTINATÁRIO", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.BOTTOM_BORDER; part2.AddCell(cell);
            cell = new PdfPCell(new Phrase("SERV. ESPEC.", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.BOTTOM_BORDER; part2.AddCell(cell);
            cell = new PdfPCell(new Phrase("N. REGISTO", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
            cell.Border = Rectangle.BOTTOM_BORDER; part2.AddCell(cell);
            // Split always returns at least one element, so the Length > 0 block always runs. Each
            // report therefore adds six rows of three cells, keeping the three-column grid
            // aligned.
            foreach(PendingReport report in list) {
                String[] memDestinatarioMorada = (report.Procurador.ProcuradorMorada != null && report.Procurador.ProcuradorMorada.Trim().Length > 0 ? 
                    report.Procurador.ProcuradorMorada : 
                    (report.Pagador.PagadorMoradaFacturacao != null && report.Pagador.PagadorMoradaFacturacao.Length > 0 ? 
                        report.Pagador.PagadorMoradaFacturacao : 
                        report.Pagador.PagadorMorada)).Split('\n');
                // Unlike parseAR, the name and conjuge are joined with " ou " in one cell.
                cell = new PdfPCell(new Phrase(report.Pagador.PagadorConjuge.Length > 0 ? (report.Pagador.PagadorNome + " ou " + report.Pagador.PagadorConjuge) : report.Pagador.PagadorNome, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                if (memDestinatarioMorada.Length > 0) {
                    // The procurador, when named, is appended to the first address line after "
                    // A/c ".
                    cell = new PdfPCell(new Phrase((memDestinatarioMorada.Length > 0 ? memDestinatarioMorada[0] : " ") + (report.Procurador.ProcuradorNome.Trim().Length > 0? " A/c " +report.Procurador.ProcuradorNome:string.Empty), new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                    cell.Border = 0; part2.AddCell(cell);
                    cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                    cell.Border = 0; part2.AddCell(cell);
                    cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                    cell.Border = 0; part2.AddCell(cell);
                }
                cell = new PdfPCell(new Phrase(memDestinatarioMorada.Length > 1 ? memDestinatarioMorada[1] : " ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase(memDestinatarioMorada.Length > 2 ? memDestinatarioMorada[2] : " ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                // The row for the fourth address line also carries the "X" mark and the
                // registration code.
                cell = new PdfPCell(new Phrase(memDestinatarioMorada.Length > 3 ? memDestinatarioMorada[3] : " ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase("X", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase(report.CodigoRegisto, new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = 0; part2.AddCell(cell);
                // The fifth and sixth address lines share the last row, separated by " / ". For
                // example, lines "P" and "Q" give "P / Q", and any line beyond the sixth is
                // dropped. The bottom borders on this row close the report's entry.
                cell = new PdfPCell(new Phrase(memDestinatarioMorada.Length > 4 ? (memDestinatarioMorada.Length > 5 ? memDestinatarioMorada[4] + " / " + memDestinatarioMorada[5] : memDestinatarioMorada[4]) : "", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = Rectangle.BOTTOM_BORDER; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                cell.Border = Rectangle.BOTTOM_BORDER; part2.AddCell(cell);
                cell = new PdfPCell(new Phrase(" ", new Font(Font.FontFamily.HELVETICA, 9, Font.NORMAL, BaseColor.BLACK)));
                cell.Border = Rectangle.BOTTOM_BORDER; part2.AddCell(cell);
            }
            document.Add(part2);
        }

        /// <summary>
        /// Fills the parseR form at fixed, unrotated page positions. The addressee block is at 8
        /// points, the company block at 12 points and the check marks at 14 points. The address is
        /// chosen in the same order as in parseAR.
        /// </summary>
        public void parseR(PendingReport report, Document document, PdfWriter pdfwrt)
        {
            String[] memDestinatarioMorada = (report.Procurador.ProcuradorMorada != null && report.Procurador.ProcuradorMorada.Trim().Length > 0 ? 
                report.Procurador.ProcuradorMorada : 
                (report.Pagador.PagadorMoradaFacturacao != null && report.Pagador.PagadorMoradaFacturacao.Length > 0 ? 
                    report.Pagador.PagadorMoradaFacturacao : 
                    report.Pagador.PagadorMorada)).Split('\n');

            String[] memEmpresaMorada = report.Empresa.EmpresaMorada.Split('\n');

            PdfContentByte cb = pdfwrt.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 8f);
            cb.BeginText();
            // Each addressee line sits 15 points below the previous one. The name is at y 723, the
            // conjuge line at 708, and the address lines at 693, 678 and 663.
            int posX = 220, posY = 723, margin = 15;// 220, 723
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Pagador.PagadorNome, posX, posY, 0); // 220, 723
            if (report.Procurador.ProcuradorNome.Trim().Length > 0)
            {
                // The second line shows the conjuge, followed by "a/c" and the procurador when a
                // procurador name is present.
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Pagador.PagadorConjuge + " a/c " + report.Procurador.ProcuradorNome, posX, posY - margin, 0);
            }
            else
            {
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Pagador.PagadorConjuge, posX, posY - margin, 0);
            }

            // At most three address lines are drawn; any further lines are left off the form.
            if (memDestinatarioMorada.Length > 0) cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[0], posX, posY - margin - margin, 0);
            if (memDestinatarioMorada.Length > 1) cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[1], posX, posY - margin - margin - margin, 0);
            if (memDestinatarioMorada.Length > 2) cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memDestinatarioMorada[2], posX, posY - margin - margin - margin - margin, 0);
            cb.EndText();

            // The company name is at y 613. Its first address line is 30 points lower, and the
            // second is 60 points lower and indented 25 points.
            posX = 220; posY = 613;
            cb = pdfwrt.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 12f);
            cb.BeginText();
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, report.Empresa.EmpresaNome, posX, posY, 0);// 220, 613
            if (memEmpresaMorada.Length > 0) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memEmpresaMorada[0], posX, posY - margin * 2, 0); }
            if (memEmpresaMorada.Length > 1) { cb.ShowTextAligned(Rectangle.ALIGN_LEFT, memEmpresaMorada[1], posX + 25, posY - margin * 4, 0); }
            cb.EndText();

            // One "X" is always drawn at (123, 527). With EnvioCartaRegistadaAR set, two more go
            // at (123, 439) and (377, 527); otherwise a single extra one goes at (319, 527).
            posX = 123; posY = 527;
            cb = pdfwrt.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 14f);
            cb.BeginText();
            cb.ShowTextAligned(Rectangle.ALIGN_LEFT, "X", posX, posY, 0);
            if (report.EnvioCartaRegistadaAR) {
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, "X", posX, posY - 88, 0);
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, "X", posX + 196 + 58, posY, 0);
            } else {
                cb.ShowTextAligned(Rectangle.ALIGN_LEFT, "X", posX + 196, posY, 0);
            }
            cb.EndText();
        }
    }
}
