/*
 * Runs raw SQL text against PostgreSQL through Npgsql, opening a new connection for each call and
 * closing and disposing it before the call returns. The connection string is the one given to the
 * constructor or, when that is null, the "default" entry in the application configuration. No
 * parameters are supported, so any values must already be written into the command text.
 */
using System;
using System.Data;
using Npgsql;
using System.Configuration;

namespace UploadFile
{
    public class DataProvider
    {
        private string _connectionString = null;
        private string ConnectionString
        {
            get
            {
                // A null field falls back to configuration, and the lookup is repeated on every
                // access rather than stored.
                if (_connectionString == null)
                    return ConfigurationManager.ConnectionStrings["default"].ConnectionString;
                else
                    return _connectionString;
            }
        }

        public DataProvider()
        { 
        }

        public DataProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void ExecuteNonQuery(string sqlCommand)
        {
            NpgsqlConnection conn = new NpgsqlConnection(ConnectionString);
            try
            {
                conn.Open();

                NpgsqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sqlCommand;

                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace, and the finally
                // block still releases the connection.
                throw;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();

                conn.Dispose();
            }
        }

        public object ExecuteScalar(string sqlCommand)
        {
            NpgsqlConnection conn = new NpgsqlConnection(ConnectionString);
            try
            {
                conn.Open();

                NpgsqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sqlCommand;

                // Returns the first column of the first row, null when there are no rows and
                // DBNull for a SQL NULL; the connection is closed in finally before the caller
                // receives the value.
                return cmd.ExecuteScalar();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();

                conn.Dispose();
            }
        }
    }
}
