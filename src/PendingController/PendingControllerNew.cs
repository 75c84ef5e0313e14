/*
 * Reads the payers from Tpagador, leaving out any row whose obs contains "|Excluir|", and returns
 * them ordered by codpagador. Each row becomes a Pagador. When a row has a spouse name or spouse
 * NIF, a second Pagador for the spouse follows it with the same code. ConnectionString must be set
 * before calling. The connection is opened and disposed within the call.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace JallaNix
{
    public class PendingControllerNew
    {
        public string ConnectionString { get; set; }
        public List<Pagador> retrievePagadores()
        {
            List<Pagador> payersList = new List<Pagador>();
            
            using (SqlConnection connection = new SqlConnection(ConnectionString))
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
                // Rows whose obs is NULL are also dropped, because NOT LIKE on NULL is not true in
                // SQL.
                query.Append("where obs not like ('%|Excluir|%')  ");
                query.Append("order by codpagador ");

                connection.Open();

                SqlCommand cmd = new SqlCommand(query.ToString(), connection);

                SqlDataReader reader = cmd.ExecuteReader();
                Pagador toAdd = new Pagador();

                while (reader.Read())
                {
                
                    toAdd = new Pagador();
                    // codpagador is read as an int and then stored as text.
                    toAdd.PagadorCodigo = reader.GetInt32(0).ToString();
                    // NULL name, NIF and spouse columns become "", so the Trim and Length checks
                    // further down never see null.
                    if (!reader.IsDBNull(1)) { toAdd.PagadorNome = reader.GetString(1).Trim(); } else { toAdd.PagadorNome = ""; }
                    if (!reader.IsDBNull(2)) { toAdd.PagadorNIF = reader.GetString(2).Trim(); } else { toAdd.PagadorNIF = ""; }
                    toAdd.PagadorOBS = reader.GetString(3);
                    if (!reader.IsDBNull(4)) { toAdd.PagadorConjuge = reader.GetString(4).Trim(); } else { toAdd.PagadorConjuge = ""; }
                    if (!reader.IsDBNull(5)) { toAdd.PagadorConjugeNIF = reader.GetString(5).Trim(); } else { toAdd.PagadorConjugeNIF = ""; }
                    toAdd.PagadorMorada = reader.GetString(6);

                    payersList.Add(toAdd);
                    // For example, payer 401 with spouse name and spouse NIF 555555555 yields two
                    // entries, both with code 401. The second entry carries only the spouse's name
                    // and NIF, and its OBS, morada and spouse fields are left unset.
                    if (toAdd.PagadorConjuge.Trim().Length > 0 || toAdd.PagadorConjugeNIF.Trim().Length > 0)
                    {
                        Pagador spouse = new Pagador();
                        spouse.PagadorCodigo = toAdd.PagadorCodigo;
                        spouse.PagadorNome = toAdd.PagadorConjuge.Trim();
                        spouse.PagadorNIF = toAdd.PagadorConjugeNIF.Trim();
                        payersList.Add(spouse);
                    }
                

                
                }

                // Each spouse entry sits directly after its payer, so the list can be longer than
                // the number of rows read.
                return payersList;
            }

        }
    }
}
