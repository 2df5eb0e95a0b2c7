<%@ Page Language="C#" Async="true" Inherits="SampleAsyncWebClient._Default" %>
<html>
<body>
    <form id="form1" runat="server">
        Message: <asp:TextBox ID="txtMessage" runat="server" />
        Destination address: <asp:TextBox ID="txtDestinationAddress" runat="server" />
        <asp:Button ID="btnPing" runat="server" Text="Ping" OnClick="btnPing_Click" />
    </form>
</body>
</html>
