public partial class wallboardvg {
    
    /// <summary>
    /// UpdatePanel1 control.
    /// </summary>
    protected global::System.Web.UI.UpdatePanel UpdatePanel1;
    
    /// <summary>
    /// Timer1 control.
    /// </summary>
    protected global::System.Web.UI.Timer Timer1;
}
