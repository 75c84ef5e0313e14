/*
 * Holds a string code, name, address and three separate email values as settable properties, with
 * no validation or defaults.
 */
using System.Data.SqlClient;
namespace JallaNix
{
    public class Procurador
    {
        public string ProcuradorCodigo { get; set; }

        public string ProcuradorNome { get; set; }

        public string ProcuradorMorada { get; set; }

        public string ProcuradorEmail { get; set; }

        public string ProcuradorEmail1 { get; set; }

        public string ProcuradorEmail2 { get; set; }
    }
}
