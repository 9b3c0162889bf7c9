/*
 * On each update-timer tick, reads filecounter.js via ReadFileFromIPF and, only when the returned
 * text equals "-2", sets Timer1's interval to 60000.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class wallboardvg : LangHelperPage
{
     protected void UpdateTimer_Tick(object sender, EventArgs e)
     {
         string str_file_content = ReadFileFromIPF("filecounter.js",true);

         // This is an exact string comparison, so null, empty or any other text leaves the
         // interval as it was.
         if (str_file_content == "-2")
         {
             try
             {
                 Timer1.Interval = 60000;
             }
             catch
             {
             }         	
         }
     }
}
