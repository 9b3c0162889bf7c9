<%@ Page Language="C#" AutoEventWireup="true" Inherits="uservg" EnableEventValidation="false" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>VisualGroups</title>
    <link id="cssStyle" runat="server" rel="stylesheet" type="text/css" href="css/uservg.css" />
    <script type="text/javascript" src="js/uservg.js"></script>
</head>
<body id="body1" runat="server">
<form id="form1" runat="server">
    <asp:ScriptManager ID="PageScriptManager" runat="server" EnablePageMethods="true" />

    <asp:UpdatePanel ID="UpdatePanel4" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <asp:TextBox ID="HiddenFieldfunction" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0A" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0B" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0C" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0D" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0E" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0F" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField100" runat="server" CssClass="unseen" OnTextChanged="onvalchang100" />
            <asp:TextBox ID="HiddenField101" runat="server" CssClass="unseen" />
            <asp:TextBox ID="ocxversion" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenFieldAfterCall" runat="server" CssClass="unseen" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="UpdatePanel3" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <asp:DropDownList ID="Stati1" runat="server" CssClass="unseen" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <asp:Timer ID="Timer1" runat="server" Interval="3000" OnTick="UpdateTimer_Tick" />
            <asp:TextBox ID="wheel" runat="server" CssClass="unseen" OnTextChanged="onvalchangwheel" />
            <asp:TextBox ID="wheelsum" runat="server" CssClass="unseen" />
            <asp:TextBox ID="wheelsum1" runat="server" CssClass="unseen" />
            <asp:TextBox ID="wheelenable" runat="server" CssClass="unseen" />
            <asp:TextBox ID="subfuncinfo" runat="server" CssClass="unseen" />
            <asp:TextBox ID="Voorkeurchoice" runat="server" CssClass="unseen" />
            <asp:TextBox ID="statuswarning" runat="server" CssClass="unseen" />
            <div id="Message" runat="server"></div>
            <div id="Div3" runat="server"></div>
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <div id="Div1" runat="server"></div>
            <div id="Div2" runat="server"></div>
            <div id="Div4" runat="server"></div>
            <div id="Div5" runat="server"></div>
            <div id="Div6" runat="server"></div>
            <asp:Button ID="Button1" runat="server" CssClass="unseen" OnClick="Button1_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:Panel ID="catoverlay" runat="server" CssClass="catoverlay unseen">
        <asp:Panel ID="catoverlayclient" runat="server" />
        <asp:Panel ID="catoverlayinter" runat="server">
            <asp:Panel ID="catheader" runat="server">
                <asp:Label ID="agftext" runat="server" />
                <asp:Label ID="cattext" runat="server" />
                <asp:Label ID="agrecid" runat="server" CssClass="unseen" />
                <asp:Label ID="defcat" runat="server" CssClass="unseen" />
            </asp:Panel>
            <asp:RadioButtonList ID="categorylist" runat="server" />
            <asp:Panel ID="catfooter" runat="server">
                <asp:Button ID="catbut" runat="server" UseSubmitBehavior="false" OnClientClick="return catsave();" />
            </asp:Panel>
            <asp:Panel ID="catfooter2" runat="server">
                <asp:Label ID="wrcat" runat="server" />
                <asp:Label ID="cattext2" runat="server" />
                <asp:Button ID="ReworkplusplusCat" runat="server" Text="++" UseSubmitBehavior="false" OnClientClick="return catrework(2);" />
                <asp:Button ID="ReworkplusCat" runat="server" Text="+" UseSubmitBehavior="false" OnClientClick="return catrework(1);" />
                <asp:Label ID="catincr" runat="server" />
            </asp:Panel>
        </asp:Panel>
    </asp:Panel>
</form>
</body>
</html>
