<%@ Page Language="C#" Inherits="Jalnevia.Db.Web.Index" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:DropDownList ID="ctrDb" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ctrDb_SelectedIndexChanged" />
        <asp:DropDownList ID="ctrTable" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ctrTable_SelectedIndexChanged" />
        <asp:DropDownList ID="ctrType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ctrType_SelectedIndexChanged">
            <asp:ListItem>Entity</asp:ListItem>
            <asp:ListItem>Method</asp:ListItem>
        </asp:DropDownList>
        <asp:HyperLink ID="btnLogout" runat="server" Text="Logout" />
        <asp:PlaceHolder ID="placeSearchProcedure" runat="server" Visible="false">
            <div>
                <asp:TextBox ID="inpProcedureName" runat="server" />
                <asp:DropDownList ID="ctrProcedureReturnType" runat="server" />
                <asp:Button ID="btnProcedure" runat="server" Text="Search Procedure" OnClick="btnProcedure_Click" />
            </div>
        </asp:PlaceHolder>
        <pre><asp:Literal ID="ctrCode" runat="server" /></pre>
        <div>Version <asp:Literal ID="txtLiteral" runat="server" /></div>
    </form>
    <form method="post" action="Down.aspx">
        <input type="hidden" id="n" runat="server" />
        <input type="hidden" id="c" runat="server" />
        <input type="submit" value="Download" />
    </form>
</body>
</html>
