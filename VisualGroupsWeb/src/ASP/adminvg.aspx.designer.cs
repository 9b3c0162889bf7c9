namespace ASP {
    public partial class adminvg {
        
        /// <summary>
        /// bodyid control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl bodyid;
        
        /// <summary>
        /// Form1 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        /// <summary>
        /// ScriptManager1 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        
        /// <summary>
        /// UpdatePanel1 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        
        /// <summary>
        /// cssStyle control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.HtmlControls.HtmlLink cssStyle;
        
        /// <summary>
        /// warningsign control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.ImageButton warningsign;
        
        /// <summary>
        /// englishflag control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.ImageButton englishflag;
        
        /// <summary>
        /// germanflag control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.ImageButton germanflag;
        
        /// <summary>
        /// logoff control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.ImageButton logoff;
        
        /// <summary>
        /// Timer1 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.Timer Timer1;
        
        /// <summary>
        /// HiddenFieldfunction control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox HiddenFieldfunction;
        
        /// <summary>
        /// hiddenrecordid control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox hiddenrecordid;
        
        /// <summary>
        /// hiddendeleterecordid control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox hiddendeleterecordid;
        
        /// <summary>
        /// hiddenrecordsubid control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox hiddenrecordsubid;
        
        /// <summary>
        /// hiddendelete control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox hiddendelete;
        
        /// <summary>
        /// Hiddenblock control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox Hiddenblock;
        
        /// <summary>
        /// HiddenCheckfunction control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox HiddenCheckfunction;
        
        /// <summary>
        /// HiddenAdminSort0 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox HiddenAdminSort0;
        
        /// <summary>
        /// HiddenDoubleSort0 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox HiddenDoubleSort0;
        
        /// <summary>
        /// HiddenDoubleSort1 control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.TextBox HiddenDoubleSort1;
        
        /// <summary>
        /// CancelRef control.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Build.ASPDesignerFileGenerator", "18.0.0.0")]
        protected global::System.Web.UI.WebControls.Button CancelRef;
    }
}
