/*
 * Data holder of two mutable strings, both null until set.
 */
namespace JallaNix
{
    public class TextoModelo
    {
        public string TextoCodigo { get; set; }
        public string TextoDescricao { get; set; }
    }
}
