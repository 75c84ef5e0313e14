/*
 * Holds one reading of temperature, humidity and light as integers, plus integer fields T1, T2, H1
 * and H2.
 */
namespace JallaNix.DTO.LaundryOS
{
    public class Temperatura
    {
        public int temperatura { get; set; }
        public int humidade { get; set; }
        public int luminosidade { get; set; }
        public int T1 { get; set; }
        public int T2 { get; set; }
        public int H1 { get; set; }
        public int H2 { get; set; }
    }
}
