// Stand-in for SharePoint's ServerContext: SharePoint cannot be had here; the context only hands
// the site on to the profile manager.
using Microsoft.SharePoint;

namespace Microsoft.Office.Server
{
    public class ServerContext
    {
        internal readonly SPSite Site;

        private ServerContext(SPSite site)
        {
            this.Site = site;
        }

        public static ServerContext GetContext(SPSite site)
        {
            return new ServerContext(site);
        }
    }
}
