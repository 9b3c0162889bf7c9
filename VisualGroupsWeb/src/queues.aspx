<%@ Page AutoEventWireup="true" Inherits="uservg" Codebehind="queues.aspx.cs" Language="C#" EnableEventValidation="false" EnableViewState="true" ViewStateMode="Enabled" MasterPageFile="~/WopApplication.Master" Title="Queue" %>
<%@ Register TagPrefix="html" Namespace="System.Web.UI.HtmlControls" Assembly="System.Web" %>
<asp:Content ID="ContentForMain" ContentPlaceHolderID="contentforretrieval" runat="Server">
    <script type="text/javascript">
            function RefreshSession()
            {
                <%System.Web.HttpContext.Current.Session["LAST_LOG_TIMEOUT_REFRESH"] = DateTime.Now.ToString("G"); %>
            }
            function reload()
            {
                var form = document.forms['form1'];
                var btnName = form.name;
                form.action = encodeURI(window.location);
                form.submit();
            }
            function resetcontrol()
            {
                var form = document.forms['form1'];
                var btnName = form.name;
                form.submit();
            }
    </script> 
    <link href="uservg.css" type="text/css" rel="Stylesheet" />
    <html:HtmlLink ID="cssStyle" runat="server" rel="stylesheet" type="text/css" Href="css/uservg.css" />
    <script type="text/javascript" src="js/uservg.js"></script>

</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="contentforheading" Runat="Server">
    <div style="float:left">
        <asp:Image ID="Image9" runat="server" src="images/queuesheading.gif" />
    </div>
    <div style="float:left;padding-left: 590px;padding-top: 0px;font-size: medium"><a runat="server" href="welcome.aspx/languge=English" id="Hcampaignlink" /></div>
    <div style="float:left;padding-left: 4px;padding-top: 0px;font-size: medium"><a runat="server" href="inbound.aspx/languge=English" id="HInbound" /></div> 
</asp:Content>
<asp:Content ID="Content1" ContentPlaceHolderID="contentformaincenter" Runat="Server">
    <div id="responsetd1" runat="server" style="float:left;padding-left: 10px;padding-top: 25px;font-size: medium;font-weight: bold">
        <asp:Label ID="Campaignmessage" runat="server" Visible="False"></asp:Label> 
    </div>
    <div style="padding-left: 600px">
        <asp:Timer ID="Timer3" runat="server" Interval="1000"></asp:Timer>
    </div>
    <div id="Campaign" runat="server" style="float:left;padding-left: 2px;padding-top: 7px;width: 932px;height: 350px;overflow:auto;">
        <asp:GridView ID="campaigngridview" runat="server" PageSize="150" onrowdatabound="campaigngridview_RowDataBound" OnLoad="campaigngridview_Load">
        </asp:GridView>
    </div>
    <div id="Message" runat="server" stylle="position:relative;attribute:Veridana:12pt" align="center">
    </div>
    <%-- The agent page's Page_Load, inherited from uservg, runs here too and needs its controls. --%>
    <asp:UpdatePanel ID="UpdatePanel4" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <asp:TextBox ID="HiddenFieldfunction" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0A" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0B" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0C" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0D" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField0E" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField100" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenField101" runat="server" CssClass="unseen" />
            <asp:TextBox ID="HiddenFieldAfterCall" runat="server" CssClass="unseen" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel3" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate><asp:DropDownList ID="Stati1" runat="server" CssClass="unseen" /></ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <asp:Timer ID="Timer1" runat="server" Interval="3000" OnTick="UpdateTimer_Tick" />
            <asp:TextBox ID="wheel" runat="server" CssClass="unseen" />
            <asp:TextBox ID="wheelsum" runat="server" CssClass="unseen" />
            <asp:TextBox ID="wheelsum1" runat="server" CssClass="unseen" />
            <asp:TextBox ID="wheelenable" runat="server" CssClass="unseen" />
            <asp:TextBox ID="subfuncinfo" runat="server" CssClass="unseen" />
            <asp:TextBox ID="Voorkeurchoice" runat="server" CssClass="unseen" />
            <asp:TextBox ID="statuswarning" runat="server" CssClass="unseen" />
            <div id="Div3" runat="server"></div>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
        <ContentTemplate>
            <div id="Div4" runat="server"></div>
            <asp:Button ID="Button1" runat="server" CssClass="unseen" OnClick="Button1_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:Panel ID="catoverlay" runat="server" CssClass="unseen">
        <asp:Label ID="agftext" runat="server" /><asp:Label ID="wrcat" runat="server" /><asp:Button ID="catbut" runat="server" UseSubmitBehavior="false" />
    </asp:Panel>

</asp:Content>
<asp:Content ID="Content4" ContentPlaceHolderID="contentforfooter" Runat="Server">
    <div style="float:left;padding-left: 0px;padding-top: 8px;">
        <asp:Image ID="Image10" runat="server" src="images/softwarecopyright.gif" />
    </div>
</asp:Content>
