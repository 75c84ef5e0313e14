/*
 * Holds one pending operation as text ID, type, state and Condominio, plus start and end times
 * that stay DateTime.MinValue until set.
 */
using System;

namespace JallaNix
{
    public class Pendentes
    {
        public string ID { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public string TipoOperacao { get; set; }
        public string Estado { get; set; }
        public string Condominio { get; set; }
    }
}
