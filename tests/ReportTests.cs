using Xunit;

namespace JallaNix.Tests
{
    public class ReportTests
    {
        const string Cabecalho = "<header><col><nome>Data</nome><size>20</size><align>l</align></col><col><nome>Valor</nome><size>20</size><align>r</align></col></header>";

        [Fact]
        public void SemCabecalhoOuComSaldoPositivoNaoHaTabela()
        {
            Report report = new Report();
            Assert.Null(report.convertXMLtoHTML("<lines><line><data>2026-01-01</data><valor>-5.00</valor></line></lines>"));
            Assert.Null(report.convertXMLtoHTML("<lines>" + Cabecalho + "<line><data>2026-01-01</data><valor>5.00</valor></line><acum><Saldo>5.00</Saldo></acum></lines>"));
            Assert.NotNull(report.convertXMLtoHTML("<lines>" + Cabecalho + "<line><data>2026-01-01</data><valor>-5.00</valor></line><acum><Saldo>-5.00</Saldo></acum></lines>"));
        }
    }
}
