/*
 * Data holder whose Name and NIF start empty rather than null.
 */
namespace JallaNix
{
    public class Insolvente
    {
        public TipoInsolvente Tipo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string NIF { get; set; } = string.Empty;
        public Pagador Pagador { get; set; }
    }
}
