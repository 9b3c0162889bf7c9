<%@ Page AutoEventWireup="true" Inherits="uservg" Codebehind="queues.aspx.cs" Language="C#" CodeFile="queues.aspx.cs" EnableEventValidation="false" EnableViewState="true" ViewStateMode="Enabled" MasterPageFile="~/WopApplication.Master" Title="Queue" %>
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
        <asp:GridView ID="campaigngridview" runat="server" PageSize="150" onrowdatabound="campaigngridview_RowDataBound">
        </asp:GridView>
    </div>
    <div id="Message" runat="server" stylle="position:relative;attribute:Veridana:12pt" align="center">
    </div>

</asp:Content>
<asp:Content ID="Content4" ContentPlaceHolderID="contentforfooter" Runat="Server">
    <div style="float:left;padding-left: 0px;padding-top: 8px;">
        <asp:Image ID="Image10" runat="server" src="images/softwarecopyright.gif" />
    </div>
</asp:Content>
