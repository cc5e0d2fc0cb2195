public partial class Default
{
    protected global::Telerik.Web.UI.RadStyleSheetManager RadStyleSheetManager1;

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

    protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

    protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

    protected global::Telerik.Web.UI.RadAsyncUpload AsyncUpload1;

    protected global::Telerik.Web.UI.RadButton btnSalvar;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl messageList;
}
