/*
 * Handles a page where files collected by a Telerik async upload control are saved one by one as
 * ImportacaoArquivo records when the save button is clicked. Each file's outcome is added to
 * messageList as an HTML list item. The user code and the other import arguments come from the
 * query string. The allowed extensions and the async postback timeout are read from appSettings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using UploadFile;

using Telerik.Web.UI;

public partial class Default : System.Web.UI.Page
{
    private int? CodigoUsuario
    {
        get
        {
            int codigoUsuario;
            // Returns null when the usuario parameter is missing or not an integer, e.g.
            // ?usuario=abc.
            if (int.TryParse(Request.QueryString["usuario"], out codigoUsuario))
            {
                return codigoUsuario;
            }
            return null;
        }
    }
   
    public List<ImportacaoArquivo> Arquivos
    {
        // On first read, the assignment expression stores a new empty list in session and also
        // yields it for the cast.
        get { return (List<ImportacaoArquivo>)(Session["files"] ?? (Session["files"] = new List<ImportacaoArquivo>())); }
        set { Session["files"] = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string fileExtensions = ConfigurationManager.AppSettings["Renleren.FileExtensions"] ?? "";
            // The setting is split on commas as it stands, so any spaces around the commas stay in
            // the entries.
            if (fileExtensions.Length > 0)
                AsyncUpload1.AllowedFileExtensions = fileExtensions.Split(',');
        }

        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AsyncPostBackTimeout"]))
        {
            // This runs on every request, not only the first; int.Parse throws if the setting is
            // not numeric.
            RadScriptManager1.AsyncPostBackTimeout = int.Parse(ConfigurationManager.AppSettings["AsyncPostBackTimeout"]);
        }
    }

    protected void btnSalvar_Click(object sender, EventArgs e)
    {
        var removeIndex = new List<int>();
        string nomeArquivo = "";
        for (int i = 0; i < AsyncUpload1.UploadedFiles.Count; i++)
        {
            var file = AsyncUpload1.UploadedFiles[i];
            nomeArquivo = file.FileName;
            try
            {
                var importacaoArquivo = new ImportacaoArquivo
                {
                    Usuario =  this.CodigoUsuario,
                    NomeArquivo = file.FileName,
                    BlobArquivo = this.GetByteArray(file),
                    Arguments = Request.QueryString
                };
                var errorMessage = importacaoArquivo.Save();
                // The index is recorded whether Save returns a message or not. Only files whose
                // processing threw stay in the control.
                removeIndex.Add(i);
                if (string.IsNullOrEmpty(errorMessage))
                {
                    this.WriteMessage(string.Format("{0}: Arquivo importado com sucesso.", nomeArquivo), ProcessStatus.Sucess);
                }
                else
                {
                    this.WriteMessage(errorMessage, ProcessStatus.Warning);
                }
            }
            catch (Exception ex)
            {
                WriteMessage(string.Format("{0}: {1}\t{2}", nomeArquivo, ex.Message, ex.InnerException), ProcessStatus.Error);
            }
        }
        // Removing from the highest index down keeps the lower indices valid: removing 0 then 2 in
        // ascending order would remove what was originally the fourth file.
        for (int i = removeIndex.Count - 1; i >= 0; i--)
        {
            AsyncUpload1.UploadedFiles.RemoveAt(removeIndex[i]);
        }
    }

    private byte[] GetByteArray(UploadedFile uploadedFile)
    {
        byte[] bytes = new byte[uploadedFile.InputStream.Length];
        // The whole stream is read in one Read call into a buffer sized from its length.
        uploadedFile.InputStream.Read(bytes, 0, (int)uploadedFile.InputStream.Length);
        return bytes;
    }

    private void WriteMessage(string msg, ProcessStatus status)
    {
        // The lowercased status name becomes the CSS class, e.g. "sucess" or "warning". The
        // message is HTML-encoded so file names and error text cannot inject markup.
        messageList.Controls.Add(new System.Web.UI.LiteralControl(
            string.Format("<li class=\"{0}\">{1}</li>", status.ToString().ToLower(), System.Web.HttpUtility.HtmlEncode(msg))));
    }
}
