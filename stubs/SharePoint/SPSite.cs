// Stand-in for SharePoint's SPSite: SharePoint cannot be had here. A site is known by its profile
// store, the file "<host of the url>.xml" in the folder named by the environment variable
// SHAREPOINT_SITES (the current folder when unset).
using System;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly string StorePath;

        public SPSite(string requestUrl)
        {
            string folder = Environment.GetEnvironmentVariable("SHAREPOINT_SITES");
            this.StorePath = Path.Combine(folder ?? string.Empty, new Uri(requestUrl).Host + ".xml");
            if (!File.Exists(this.StorePath))
            {
                throw new FileNotFoundException("No site found at " + requestUrl, this.StorePath);
            }
        }

        /// <summary>
        /// The store file is read and written whole, so a site holds nothing open.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
