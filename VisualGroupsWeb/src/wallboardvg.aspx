<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="wallboardvg.aspx.cs" Inherits="wallboardvg" %>

<!DOCTYPE html>

<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>Velvodex VisualGroups</title>

    <link rel="stylesheet" type="text/css" id="cssStyle1" href="css\\StandardWallboardStyle.CSS?v=1.5" />
    <link rel="stylesheet" type="text/css" id="Link1" href="css\\AgentWallboards.CSS?v=1.5" />
    <link rel="stylesheet" type="text/css" id="Link2" href="css\\AgentWallboards_dark.CSS?v=1.5" />
    <script language="JavaScript" type="text/javascript" src="js/menu_functions.js"></script>

    <script language="JavaScript" type="text/javascript" src="js/wallboards.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/AttendantWallboard.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/VisualGroups_v2/startup2.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/visual_groups_v2.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/visual_groups_handling.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/TransferSequence.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/multiple_select.js?b=10039297"></script>
    <script language="JavaScript" type="text/javascript" src="js/moment.js"></script>
    <script language="JavaScript" type="text/javascript" src="js/dashboard_handling.js?v=1.5"></script>

    <!-- IE8 fix -->


    <!--[if IE 8]>
        <style>
            .multipleSelect .ms-options ul {
                width: 100px;
            }
        </style>
    <![endif]-->
</head>

<body>
    <form id="form1" runat="server">
        <asp:scriptmanager runat="server" id="ScriptManager1" enablepagemethods="true">
        </asp:scriptmanager>
        <asp:updatepanel id="UpdatePanel1" runat="server">
                <contenttemplate>
        <div ID="Wallboardcontent" runat="server" class="unseen">
         <div id="window_size_validator">
                This resolution or aspect ratio is not supported. try landscape mode or a larger resolution.
        </div>
        <div id="Wallboardcontent0" runat="server">
            <!-- Wallboarddata (pos1) -->
            <div id="Wallboarddata1" class="JGEYFHKSDJFSD123"></div>
            <div id="Wallboarddata2" class="KJDHFKSDQH231"></div>

            <div id="whole_wallboard_table" class='title_style'></div>
            <div id="WALLBOARD_time" class='time_style'></div>
            <div id="greendown"></div>
            <div id="yellowdown"></div>
            <div id="reddown"></div>


        <!--  DirectoryPresentwithcallswallboard-->
            <div id="DirectoryPresentwithcallswallboard" class="wallb"></div>

       </div>
       <div id="Wallboardcontent1" runat="server">
         <!-- direct call -->

            <table><tr><td colspan='7' style='text-align:center; '><div  id='current_time' class='title_style'></div></td></tr><div id='tfoot'></div></table>

            <div id="ivrdata_003"></div>
            <div id="altivrdata_003"></div>
            <div id="currentts_003"></div>

            <div id="alt_first_info_003"></div>
            <div id="alt_title_for_second_list_003"></div>
            <div id="alt_second_info_003"></div>
       </div>
        <div id="Wallboardcontent2" runat="server" style="height:100%;">
              <!-- for dragging around the columns -->

            <div ID="dragger" style="position:absolute; display:none"  >
            </div>
       </div>
          <!-- insert pos2 -->
 </div>
            
            <asp:timer ID="Timer1" runat="server" Interval="5000" 
                ontick="UpdateTimer_Tick">
            </asp:timer>
             
             

</contenttemplate>             

        </asp:updatepanel> 
        
    </form>
    
</body>
</html>
