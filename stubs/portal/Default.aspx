<%-- Stand-in for a portal page that hosts the web part; the portal itself is not rebuilt. --%>
<%@ Page Language="C#" %>
<%@ Register Assembly="AjaxWebPart" Namespace="AjaxWebPart" TagPrefix="portal" %>
<script runat="server">
    protected override void Render(HtmlTextWriter writer)
    {
        // ASP.NET on .NET Framework ends onsubmit with its own script, which returns true; Mono's leaves it out.
        this.PortalForm.Attributes["onsubmit"] += " return true;";
        base.Render(writer);
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>Portal</title>
    <script type="text/javascript">
        function _spFormOnSubmitWrapper()
        {
            return true;
        }
    </script>
</head>
<body>
    <form id="PortalForm" runat="server" onsubmit="return _spFormOnSubmitWrapper();">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <portal:AjaxWebPart ID="Calculator" runat="server" />
    </form>
</body>
</html>
