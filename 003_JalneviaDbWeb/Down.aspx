<%@ Page Language="C#" Inherits="Jalnevia.Db.Web.Down" %>
