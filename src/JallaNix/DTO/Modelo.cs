/*
 * Data holder of a code, two strings and a TextoModelo list that starts null.
 */
using System.Collections.Generic;

namespace JallaNix.DTO
{
    public class Modelo
    {
        public int ModeloCodigo { get; set; }
        public string ModeloAssunto { get; set; }
        public string ModeloTemplate { get; set; }
        public List<TextoModelo> ModeloTextos { get; set; }
    }
}
