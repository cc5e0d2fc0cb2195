// Stand-in for Telerik UI for ASP.NET AJAX, which no package registry serves: only the controls
// and members that Default.aspx and its code use, built on the plain ASP.NET controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadStyleSheetManager : Control
    {
    }

    public class RadAjaxManager : Control
    {
    }

    public class RadAjaxLoadingPanel : Control
    {
    }

    public class RadScriptManager : ScriptManager
    {
    }

    public class RadButton : Button
    {
    }

    public class UploadedFile
    {
        public string FileName { get; private set; }
        public Stream InputStream { get; private set; }

        public UploadedFile(HttpPostedFile file)
        {
            this.FileName = file.FileName;
            this.InputStream = file.InputStream;
        }
    }

    public class RadAsyncUpload : Control
    {
        private List<UploadedFile> _uploadedFiles = null;

        public string[] AllowedFileExtensions
        {
            get { return (string[])ViewState["AllowedFileExtensions"] ?? new string[0]; }
            set { ViewState["AllowedFileExtensions"] = value; }
        }

        // The files posted in this control's own field whose extension is allowed.
        public List<UploadedFile> UploadedFiles
        {
            get
            {
                if (_uploadedFiles == null)
                {
                    _uploadedFiles = new List<UploadedFile>();
                    HttpFileCollection files = Page.Request.Files;
                    for (int i = 0; i < files.Count; i++)
                    {
                        if (files.AllKeys[i] == UniqueID && IsAllowed(files[i].FileName))
                            _uploadedFiles.Add(new UploadedFile(files[i]));
                    }
                }
                return _uploadedFiles;
            }
        }

        private bool IsAllowed(string fileName)
        {
            string extension = Path.GetExtension(fileName).TrimStart('.');
            return fileName.Length > 0 && (AllowedFileExtensions.Length == 0 || Array.Exists(AllowedFileExtensions,
                allowed => string.Equals(allowed.Trim().TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.Form.Enctype = "multipart/form-data";
        }

        /// <summary>
        /// Writes one plain file input that is posted with the form, whereas Telerik's
        /// RadAsyncUpload sends files ahead of the postback through its own script.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"file\" id=\"{0}\" name=\"{1}\" multiple=\"multiple\" />", ClientID, UniqueID);
        }
    }
}
