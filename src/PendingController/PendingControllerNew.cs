using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;


using JallaNix.DTO;


using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;



namespace JallaNix
{
    public class PendingControllerNew
    {
        public string ConnectionString { get; set; }
        public List<Pagador> retrievePagadores()
        {
            List<Pagador> payersList = new List<Pagador>();
            
            using (System.Data.SqlClient.SqlConnection sqlConnection1 = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {

            
                StringBuilder query = new StringBuilder();
                query.Append("SELECT ");
                query.Append("codpagador, ");
                query.Append("nome, ");
                query.Append("ncontribuinte, ");
                query.Append("obs, ");
                query.Append("conjuge, ");
                query.Append("ncontribuinteconjuge, ");
                query.Append("morada ");
                query.Append("from Tpagador ");
                query.Append("where obs not like ('%|Excluir|%')  ");
                query.Append("order by codpagador ");

                sqlConnection1.Open();

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query.ToString(), sqlConnection1);

                System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                Pagador toAdd = new Pagador();

                while (reader.Read())
                {
                
                    toAdd = new Pagador();
                    toAdd.PagadorCodigo = reader.GetInt32(0).ToString();
                    if (!reader.IsDBNull(1)) { toAdd.PagadorNome = reader.GetString(1).Trim(); } else { toAdd.PagadorNome = ""; }
                    if (!reader.IsDBNull(2)) { toAdd.PagadorNIF = reader.GetString(2).Trim(); } else { toAdd.PagadorNIF = ""; }
                    toAdd.PagadorOBS = reader.GetString(3);
                    if (!reader.IsDBNull(4)) { toAdd.PagadorConjuge = reader.GetString(4).Trim(); } else { toAdd.PagadorConjuge = ""; }
                    if (!reader.IsDBNull(5)) { toAdd.PagadorConjugeNIF = reader.GetString(5).Trim(); } else { toAdd.PagadorConjugeNIF = ""; }
                    toAdd.PagadorMorada = reader.GetString(6);

                    payersList.Add(toAdd);
                    if (toAdd.PagadorConjuge.Trim().Length > 0 || toAdd.PagadorConjugeNIF.Trim().Length > 0)
                    {
                        Pagador spouse = new Pagador();
                        spouse.PagadorCodigo = toAdd.PagadorCodigo;
                        spouse.PagadorNome = toAdd.PagadorConjuge.Trim();
                        spouse.PagadorNIF = toAdd.PagadorConjugeNIF.Trim();
                        payersList.Add(spouse);
                    }
                

                
                }

                return payersList;
            }

        }
    }
}
