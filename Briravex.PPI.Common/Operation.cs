using System;

namespace Briravex.PPI.Common
{
    /// <summary>
    /// Enum for specifying the current operation as specified by the inputs
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Unspecified operation
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// Import profile properties from file to SharePoint
        /// </summary>
        ImportProperties = 1,
        /// <summary>
        /// Export profile properties from SharePoint to file
        /// </summary>
        ExportProperties = 2,
        /// <summary>
        /// Import profiles from file to SharePoint
        /// </summary>
        ImportProfiles = 3,
        /// <summary>
        /// Export profile from SharePoint to file
        /// </summary>
        ExportProfiles = 4
    }
}
