/*
 * Holds one alert as an integer reason code plus its timestamp.
 */
using System;

namespace JallaNix.DTO.LaundryOS
{
    public class Alertas
    {
        public int ReasonID { get; set; }
        public DateTime DataHora { get; set; }
    }
}
