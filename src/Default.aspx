<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Default" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<!DOCTYPE html>
<html>
<head>
    <title>Renleren - Upload de arquivos</title>
</head>
<body>
    <telerik:RadStyleSheetManager ID="RadStyleSheetManager1" runat="server" />
    <form id="form1" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
        <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" />
        <telerik:RadAsyncUpload ID="AsyncUpload1" runat="server" />
        <telerik:RadButton ID="btnSalvar" runat="server" Text="Salvar" OnClick="btnSalvar_Click" />
        <ul id="messageList" runat="server"></ul>
    </form>
</body>
</html>
