/*
 * Prepares the renleren_uploadfile schema in PostgreSQL when the web application starts. If the
 * schema is absent, the App_Data install script runs. Otherwise the stored version is read from
 * renleren_uploadfile.sistema. The 1.1 upgrade script runs when that version is missing or older
 * than 1.1, and the table is then rewritten with the running assembly's version. The other
 * application and session handlers have empty bodies.
 */
using System;
using System.Configuration;
using System.IO;

namespace UploadFile
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e) 
        {
            // Removes the literal text "renleren_uploadfile," from the configured connection
            // string before any query runs.
            var defaultConnectionString = ConfigurationManager.ConnectionStrings["default"].ConnectionString.Replace("renleren_uploadfile,", "");
            string scriptPath;
            var assemblyVersion = typeof(Default).Assembly.GetName().Version;

            var dataProvider = new DataProvider(defaultConnectionString);
            var schemaObject = dataProvider.ExecuteScalar("SELECT oid FROM pg_namespace WHERE nspname = 'renleren_uploadfile'");
            // ExecuteScalar gives null when no namespace row matches, so both null and DBNull mean
            // the schema does not exist yet.
            if (System.Convert.IsDBNull(schemaObject) || schemaObject == null)
            {
                scriptPath = Server.MapPath(@"~/App_Data/script_install.sql");
                if (File.Exists(scriptPath))
                {
                    string scriptCommand = string.Empty;
                    // The second argument lets the reader choose the encoding from a byte order
                    // mark in the script.
                    using (var sr = new StreamReader(scriptPath, true))
                    {
                        scriptCommand = sr.ReadToEnd();
                        sr.Close();
                    }
                    if (!string.IsNullOrEmpty(scriptCommand))
                    {
                        // The whole script is sent as one command. No version row is written on
                        // this branch; that happens on a later start, once the schema exists.
                        dataProvider.ExecuteNonQuery(scriptCommand);
                    }
                }
            }
            else
            {
                // Relies on public.fnc_objectoexiste returning a boolean; the cast throws if it
                // returns NULL.
                var existTableSistema = (bool)dataProvider.ExecuteScalar("SELECT public.fnc_objectoexiste('TABLE', 'renleren_uploadfile.sistema', '')");
                string versaoBanco = null;
                if (existTableSistema)
                {
                    // NULLIF turns an empty version into NULL, and the as-cast turns DBNull or a
                    // missing row into null, so each of these counts as no version.
                    versaoBanco = dataProvider.ExecuteScalar("SELECT NULLIF(versao, '') FROM renleren_uploadfile.sistema") as string;
                }
                if (versaoBanco == null || Version.Parse(versaoBanco) < Version.Parse("1.1"))
                {
                    scriptPath = Server.MapPath(@"~/App_Data/script_upgrade_1.1.sql");
                    if (File.Exists(scriptPath))
                    {
                        string scriptCommand = string.Empty;
                        using (var sr = new StreamReader(scriptPath, true))
                        {
                            scriptCommand = sr.ReadToEnd();
                            sr.Close();
                        }
                        if (!string.IsNullOrEmpty(scriptCommand))
                        {
                            dataProvider.ExecuteNonQuery(scriptCommand);
                            versaoBanco = "1.1.0.0";
                        }
                    }
                }
                // Clears the table and then inserts a single row, so each start stamps the current
                // assembly version even when no upgrade ran.
                dataProvider.ExecuteNonQuery("DELETE FROM renleren_uploadfile.sistema");
                dataProvider.ExecuteNonQuery("INSERT INTO renleren_uploadfile.sistema (versao) VALUES ('" + assemblyVersion.ToString() + "')");
            }
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
