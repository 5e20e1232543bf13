// Stand-in for SharePoint's ContextFilterWebPart: SharePoint, the host that loads filter web parts,
// cannot be had here. It gives the side that the host and connected web parts use: the filter's
// values and its rendered design-time text.
using System.Collections.ObjectModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.Portal.WebControls
{
    public abstract class ContextFilterWebPart : WebPart
    {
        protected abstract string[] GetRawFilterValues();

        protected virtual string DesignTimeHtml
        {
            get { return string.Empty; }
        }

        public virtual bool FilterConfigured
        {
            get { return true; }
        }

        /// <summary>
        /// The values that connected web parts read, null when the filter has none.
        /// </summary>
        public ReadOnlyCollection<string> ParameterValues
        {
            get
            {
                string[] values = this.GetRawFilterValues();
                return values == null ? null : new ReadOnlyCollection<string>(values);
            }
        }

        /// <summary>
        /// Mono's WebPart lacks CreateEditorParts, so this is what base.CreateEditorParts() reaches.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            return new EditorPartCollection();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(this.DesignTimeHtml);
        }
    }
}
