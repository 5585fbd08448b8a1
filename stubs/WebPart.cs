// Stand-in for the portal's web-part base, System.Web.UI.WebControls.WebParts.WebPart, used off
// Windows. Mono's WebPart keeps its child controls outside the page's control tree and throws
// when it renders, so posted values and clicks never reach the part. Only what AjaxWebPart uses.
using System.Web.UI;

namespace System.Web.UI.WebControls.WebParts
{
    public abstract class WebPart : Panel, INamingContainer
    {
        /// Whether visitors can export the WebPart properties; exporting is the portal's work.
        public virtual WebPartExportMode ExportMode { get; set; }
    }
}
