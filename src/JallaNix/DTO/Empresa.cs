/*
 * Carries an integer code plus name and address strings, unvalidated.
 */
namespace JallaNix.DTO
{
    public class Empresa
    {
        public int EmpresaCodigo { get; set; }

        public string EmpresaNome { get; set; }

        public string EmpresaMorada { get; set; }
    }
}
