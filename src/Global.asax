<%@ Application Language="C#" Inherits="UploadFile.Global" %>
