/*
 * Page event that, as each page ends, writes "Página " and the page number centred at half the
 * page width, 30 points above the bottom edge, in 8-point black Helvetica.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace JallaNix.PDF
{
    public class MyFooter : PdfPageEventHelper
    {
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            PdfContentByte cb = writer.DirectContent;
            cb.SetColorFill(BaseColor.BLACK);
            cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED), 8f);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, "Página " + writer.PageNumber, document.PageSize.Width / 2, 30, 0);
            cb.EndText();
        }
    }
}
