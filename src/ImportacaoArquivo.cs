using System;
using System.Configuration;
using System.Data;
using System.Text;
using Npgsql;
using System.Transactions;
using System.IO;
using System.Collections.Specialized;

namespace UploadFile
{
    /// <summary>
    /// Stores one uploaded file as numbered text lines, then hands them to a database function for
    /// processing.
    /// </summary>
    public class ImportacaoArquivo
    {
        public long Id { get; set; }
        public int? Usuario {get; set;}
        public string NomeArquivo {get; set;}
        public byte[] BlobArquivo {get; set;}
        public NameValueCollection Arguments { get; set; }

        private long IdArquivo = 0;
        private string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["default"].ConnectionString; }
        }

        public string Save()
        {
            string errorMessage;
            using (NpgsqlConnection conn = new NpgsqlConnection(this.ConnectionString))
            {
                // Open happens inside the scope so the connection can enlist in it. Without
                // Complete, disposing the scope aborts the transaction.
                using (TransactionScope scope = new TransactionScope())
                {
                    conn.Open();
                    errorMessage = this.SaveInternal(conn);
                    scope.Complete();
                    conn.Close();
                }
            }
            return errorMessage;
        }

        private string SaveInternal(NpgsqlConnection conn)
        {
            // One id is drawn per save and shared by every line. PostgreSQL does not give sequence
            // values back on rollback.
            this.IdArquivo = this.GetIdArquivo(conn);

            using (StringReader sr = new StringReader(
                EncodingHelper.GetEncoding(BlobArquivo).GetString(BlobArquivo).TrimStart('\uFEFF')))
            {
                int contador = 0;
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Numbering starts at 1, so a three-line file gives 1, 2, 3. ReadLine adds no
                    // empty line after a trailing newline.
                    this.InsertLine(conn, ++contador, line);
                }
            }
            return ProcessarArquivo(conn);
        }

        private long GetIdArquivo(NpgsqlConnection conn)
        {
            string sqlCommand = "SELECT NEXTVAL('arquivoupload_idarquivo')";
            var cmd = conn.CreateCommand();
            cmd.CommandText = sqlCommand;
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        private void InsertLine(NpgsqlConnection conn, int sequencia, string conteudoLinha)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("INSERT INTO arquivotextoupload");
            sql.Append(" (idarquivo, sequencia, nomearquivo, linhaarquivo, usuario)");
            sql.Append("VALUES");
            sql.AppendFormat("(@idarquivo, @sequencia, @nomearquivo, @linhaarquivo, @usuario) ");

            NpgsqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql.ToString();
            cmd.Parameters.AddWithValue("@idarquivo", this.IdArquivo);
            cmd.Parameters.AddWithValue("@sequencia", sequencia);
            cmd.Parameters.AddWithValue("@nomearquivo", this.NomeArquivo);
            cmd.Parameters.AddWithValue("@linhaarquivo", conteudoLinha);
            cmd.Parameters.AddWithValue("@usuario", (object)this.Usuario ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        private string ProcessarArquivo(NpgsqlConnection conn)
        {
            HStoreItemCollection args = new HStoreItemCollection(this.Arguments);
            var hstoreArgs = args.ToString();
            // The id is a long formatted into the SQL. The query arguments go in as a parameter
            // holding hstore text, e.g. a=>"1",b=>"2".
            var sqlCommand = string.Format("SELECT fnc_arquivotextoupload_processar({0}, @argumentos::TEXT)", this.IdArquivo);

            var cmd = conn.CreateCommand();
            cmd.CommandText = sqlCommand;
            cmd.Parameters.AddWithValue("@argumentos", hstoreArgs);

            var errorMessage = cmd.ExecuteScalar();
            // A SQL NULL result means no error. Any other result must be a string or the cast
            // throws.
            if (errorMessage != Convert.DBNull)
                return (string)errorMessage;
            return null;
        }
    }
}
