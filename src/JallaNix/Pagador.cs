/*
 * Holds a payer record as thirteen auto-implemented string properties with no validation or logic,
 * so each starts as null and takes any text; the three email fields and the two Morada fields are
 * separate values.
 */
namespace JallaNix
{
    public class Pagador
    {
        public string PagadorCodigo { get; set; }
        public string PagadorNome { get; set; }
        public string PagadorConjuge { get; set; }
        public string PagadorConjugeNIF { get; set; }
        public string PagadorMorada { get; set; }
        public string PagadorMoradaFacturacao { get; set; }
        public string PagadorEmail { get; set; }
        public string PagadorEmail1 { get; set; }
        public string PagadorEmail2 { get; set; }
        public string PagadorNIF { get; set; }
        public string PagadorOBS { get; set; }

        public string PagadorCondominio { get; set; }
        public string PagadorFraccao { get; set; }


    }
}
