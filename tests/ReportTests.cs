/*
 * Checks how Report.convertXMLtoHTML turns line XML into a table: one test covers when it returns
 * null, and the other draws a table into a PDF under Dados and compares text edges through
 * MargemPdf, both inherited from Base.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace JallaNix.Tests
{
    public class ReportTests : Base
    {
        /// <summary>
        /// Two columns, each with a name, a width and an alignment, where "l" is left and "r" is
        /// right.
        /// </summary>
        const string Cabecalho = "<header><col><nome>Data</nome><size>20</size><align>l</align></col><col><nome>Valor</nome><size>20</size><align>r</align></col></header>";

        [Fact]
        public void SemCabecalhoOuComSaldoPositivoNaoHaTabela()
        {
            Report report = new Report();
            // With no header there is no table, even though the value is negative.
            Assert.Null(report.convertXMLtoHTML("<lines><line><data>2026-01-01</data><valor>-5.00</valor></line></lines>"));
            // With a header, a positive Saldo gives null and a negative one gives a table.
            Assert.Null(report.convertXMLtoHTML("<lines>" + Cabecalho + "<line><data>2026-01-01</data><valor>5.00</valor></line><acum><Saldo>5.00</Saldo></acum></lines>"));
            Assert.NotNull(report.convertXMLtoHTML("<lines>" + Cabecalho + "<line><data>2026-01-01</data><valor>-5.00</valor></line><acum><Saldo>-5.00</Saldo></acum></lines>"));
        }

        [Fact]
        public void ColunasSemAlinhamentoFicamAEsquerdaEOSaldoNaUltimaColuna()
        {
            string ficheiro = Path.Combine(Dados, "stubs", "tabela.pdf");
            Document doc = new Document();
            PdfWriter.GetInstance(doc, new FileStream(ficheiro, FileMode.Create));
            doc.Open();
            // The result goes straight into Document.Add, so it must be an iText element.
            doc.Add(new Report().convertXMLtoHTML("<lines><header><col><nome>Data</nome><size>20</size></col><col><nome>Descrição</nome><size>60</size></col>" +
                "<col><nome>Valor</nome><size>20</size><align>r</align></col></header><line><data>2026-01-15</data><descricao>Quota</descricao><valor>-50.00</valor></line>" +
                "<line><data>2026-02-15</data><descricao>Quota</descricao><valor>-5.00</valor></line><acum><Saldo>-55.00</Saldo></acum></lines>"));
            // Closing writes the file before it is measured.
            doc.Close();

            // Precision 0 compares the positions after rounding them to whole units.
            Assert.Equal(MargemPdf(ficheiro, "Data", "xMin"), MargemPdf(ficheiro, "2026-02-15", "xMin"), 0);
            Assert.Equal(MargemPdf(ficheiro, "Valor", "xMax"), MargemPdf(ficheiro, "-5.00", "xMax"), 0);
            // The total ending at the Valor header's right edge shows that Saldo sits in the last
            // column.
            Assert.Equal(MargemPdf(ficheiro, "Valor", "xMax"), MargemPdf(ficheiro, "-55.00", "xMax"), 0);
        }
    }
}
