/*
 * Plain data holder of six string properties, all mutable and null until set, with no validation.
 */
namespace JallaNix
{
    public class Condominio
    {
        public string CondominioCodigo { get; set; }
        public string CondominioNome { get; set; }
        public string CondominioMorada { get; set; }
        public string CondominioNIB { get; set; }
        public string CondominioBanco { get; set; }
        public string CondominioNIF { get; set; }
    }
}
