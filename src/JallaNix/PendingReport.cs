/*
 * Mutable record with no logic of its own. It holds identifiers and an integer status, three dates
 * (StartDate, EndDate and DataCarta), five Envio flags, a debit start/end pair beside
 * IncluirDebitos, a list of email addresses, and four Generated flags. It also links one
 * Condominio, Pagador, Procurador, Empresa and Modelo. The DateTime fields start at
 * DateTime.MinValue, and the references and the Emails list start null.
 */
using System;
using System.Collections.Generic;
using JallaNix.DTO;

namespace JallaNix
{
    public class PendingReport
    {
        public int Id { get; set; }
        public string PendenteID { get; set; }
        public int Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime DataCarta { get; set; }
        public string Localizacao { get; set; }
        public bool EnvioEmail { get; set; }
        public bool EnvioCarta { get; set; }
        public bool EnvioCartaRegistada { get; set; }
        public bool EnvioCartaRegistadaAR { get; set; }
        public bool EnvioCartaRegistadaARC { get; set; }
        public bool IncluirDebitos { get; set; }
        public DateTime DebitoInicio { get; set; }
        public DateTime DebitoFim { get; set; }
        public List<string> Emails { get; set; }
        public string CodigoRegisto { get; set; }
        public string Acta { get; set; }
        public string Valor_1 { get; set; }
        public bool EmailGenerated { get; set; }
        public bool CartaGenerated { get; set; }
        public bool CartaRegistoGenerated { get; set; }
        public bool CartaRegistoARGenerated { get; set; }

        public Condominio Condominio { get; set; }
        public Pagador Pagador { get; set; }
        public Procurador Procurador { get; set; }
        public Empresa Empresa { get; set; }
        public Modelo Modelo { get; set; }
    }
}
