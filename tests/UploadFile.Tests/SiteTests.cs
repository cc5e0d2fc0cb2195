/*
 * Exercises the running site over HTTP and checks its results in the database through
 * DataProvider. Get fetches the page. Post first GETs the same query to collect the hidden form
 * fields, then sends them back in a multipart form with the Salvar button and the given files in
 * the AsyncUpload1 field. Lines reads back what the site stored for one file name. Each test's
 * uploaded names start with its own run prefix, so the database checks only see that test's rows.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace UploadFile.Tests
{
    // Runs against the site that test.sh starts on a database without the schema renleren_uploadfile.
    public class SiteTests
    {
        private const string Site = "http://127.0.0.1:8080/Default.aspx";
        private readonly DataProvider dataProvider = new DataProvider();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own prefix, and rows
        /// left by earlier runs never match the name filters.
        /// </summary>
        private readonly string run = Guid.NewGuid().ToString("N");

        [Fact]
        public void FirstRequestInstallsTheSchemaAndARestartUpgradesAnEmptyVersion()
        {
            // This first request lets the site's start install the schema. to_regclass and
            // to_regprocedure give null for an object that is missing, so the check is true only
            // when all three exist.
            Get("?usuario=7");

            Assert.Equal(true, dataProvider.ExecuteScalar("SELECT to_regclass('arquivotextoupload') IS NOT NULL"
                + " AND to_regclass('arquivoupload_idarquivo') IS NOT NULL"
                + " AND to_regprocedure('fnc_arquivotextoupload_processar(bigint, text)') IS NOT NULL"));

            // A changed Web.config (src/, five folders above bin/Debug/net48) restarts the site, and its start runs again.
            dataProvider.ExecuteNonQuery("DELETE FROM sistema; INSERT INTO sistema (versao) VALUES ('')");
            System.IO.File.SetLastWriteTime(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/Web.config"), DateTime.Now);
            // Polls up to 30 times, one second apart, while versao is still the empty string. Each
            // Get gives the restarted site a request to start on.
            for (int i = 0; i < 30 && "".Equals(dataProvider.ExecuteScalar("SELECT versao FROM sistema")); i++)
            {
                System.Threading.Thread.Sleep(1000);
                Get("?usuario=7");
            }
            // The restarted start found the empty version and upgraded it to this one.
            Assert.Equal("1.1.0.0", dataProvider.ExecuteScalar("SELECT versao FROM sistema"));
        }

        [Fact]
        public void PageShowsFileFieldButtonAndEmptyMessageList()
        {
            string page = Get("?usuario=7");

            Assert.Contains("<input type=\"file\" id=\"AsyncUpload1\" name=\"AsyncUpload1\" multiple=\"multiple\" />", page);
            Assert.Contains("<input type=\"submit\" name=\"btnSalvar\" value=\"Salvar\" id=\"btnSalvar\" />", page);
            Assert.Contains("<ul id=\"messageList\"></ul>", page);
        }

        [Fact]
        public void ImportStoresAllowedFilesLineByLineWithTheirArguments()
        {
            // a.txt is UTF-8 with a BOM and a trailing \n. b.csv is UTF-16 with a BOM, uses \r\n
            // and has no final newline. The checks below expect the BOMs and line ends to be
            // dropped, so "um\r\ndois" becomes "um/7|dois/7".
            string page = Post("?usuario=7&processo=teste",
                Tuple.Create(run + "a.txt", Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("primeira\nsegunda ç\n")).ToArray()),
                Tuple.Create(run + "b.csv", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("um\r\ndois")).ToArray()),
                Tuple.Create(run + "c.pdf", Encoding.UTF8.GetBytes("nada")));

            Assert.Contains(run + "a.txt: Arquivo importado com sucesso.", page);
            Assert.Contains(run + "b.csv: Arquivo importado com sucesso.", page);
            Assert.Equal("primeira/7|segunda ç/7", Lines(run + "a.txt"));
            Assert.Equal("um/7|dois/7", Lines(run + "b.csv"));
            // Only the two imported files have rows here, each holding the query's processo
            // argument.
            Assert.Equal(2L, dataProvider.ExecuteScalar("SELECT count(*) FROM arquivoupload"
                + " WHERE nomearquivo LIKE '" + run + "%' AND argumentos -> 'processo' = 'teste'"));
            // The .pdf file leaves no lines and no success message.
            Assert.Equal("", Lines(run + "c.pdf"));
        }

        [Fact]
        public void ImportReportsEmptyFilesMalformedArgumentsAndStoresAMissingUserAsNull()
        {
            // A zero-byte file is reported as a warning, not a success.
            Assert.Contains("<li class=\"warning\">", Post("?usuario=7", Tuple.Create(run + "vazio.txt", new byte[0])));

            // %22 puts a double quote in the argument value. The import fails with an error naming
            // the file, HTML-encoded, and stores none of its lines.
            string page = Post("?usuario=7&processo=te%22ste", Tuple.Create(run + "<aspas>.txt", Encoding.UTF8.GetBytes("linha")));
            Assert.Contains("<li class=\"error\">" + run + "&lt;aspas&gt;.txt: ", page);
            Assert.Equal("", Lines(run + "<aspas>.txt"));

            // A usuario that is not a number is stored as null, which Lines shows as nothing after
            // the slash.
            Post("?usuario=x", Tuple.Create(run + "anonimo.txt", Encoding.UTF8.GetBytes("linha")));
            Assert.Equal("linha/", Lines(run + "anonimo.txt"));
        }

        // The file's lines in order, each with its user, as "linha/usuario|...", or "" when it has none.
        private string Lines(string nomeArquivo)
        {
            // string_agg over no rows gives null, and Convert.ToString turns that into "".
            return Convert.ToString(dataProvider.ExecuteScalar("SELECT string_agg(linhaarquivo || '/' || coalesce(usuario::text, ''), '|' ORDER BY sequencia)"
                + " FROM arquivotextoupload WHERE nomearquivo = '" + nomeArquivo + "'"));
        }

        private static string Get(string query)
        {
            using (var client = new HttpClient())
            {
                return client.GetStringAsync(Site + query).Result;
            }
        }

        // Posts the page's form as the browser does: its hidden fields, Salvar, and the files in AsyncUpload1.
        private static string Post(string query, params Tuple<string, byte[]>[] files)
        {
            using (var client = new HttpClient())
            {
                var form = new MultipartFormDataContent();
                // Hidden fields such as the view state are read from a fresh GET of the same query
                // and sent back, so the postback looks as if it came from that rendered page.
                foreach (Match field in Regex.Matches(Get(query), "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                    form.Add(new StringContent(field.Groups[2].Value), field.Groups[1].Value);
                // Sending the button's name with its value is what makes the page treat the
                // request as a Salvar click.
                form.Add(new StringContent("Salvar"), "btnSalvar");
                foreach (var file in files)
                    form.Add(new ByteArrayContent(file.Item2), "AsyncUpload1", file.Item1);
                return client.PostAsync(Site + query, form).Result.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
