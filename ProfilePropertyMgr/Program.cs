/*
 * Reads the command-line arguments into a ProgramInputs object and, when they are valid, opens the
 * site at the given URL and builds a user profile manager from that site's server context. It then
 * hands the inputs and manager to one WorkerBee routine chosen by the requested operation.
 * Exceptions raised while opening the site or doing the work are caught and written through Trace.
 * Invalid inputs skip all of this and print usage help instead.
 */
using System;
using Briravex.PPI.Common;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;

namespace ProfilePropertyMgr
{
    class Program
    {
        static void Main(string[] args)
        {
            ProgramInputs inputs = new ProgramInputs(args);
            if (inputs.IsValid)
            {
                try
                {
                    // The using block disposes the site when the operation finishes or throws, so
                    // the catch below runs after disposal.
                    using (SPSite site = new SPSite(inputs.Url))
                    {
                        ServerContext context = ServerContext.GetContext(site);
                        // The manager is built from this site's context, so every import and
                        // export works against the profile store reached through the URL given.
                        UserProfileManager profileManager = new UserProfileManager(context);
                        switch (inputs.CurrentOperation)
                        {
                            case Operation.Unspecified:
                                // This throw is caught by the handler below, so an unknown or
                                // miscased operation ends with a traced message rather than an
                                // unhandled crash.
                                throw new InvalidOperationException("Invalid input operation specified, or input operation omitted, cannot continue. Take notice of the casing of your input operation.");

                            case Operation.ImportProperties:
                                WorkerBee.ImportProperties(inputs, profileManager);
                                break;

                            case Operation.ExportProperties:
                                WorkerBee.ExportProperties(inputs, profileManager);
                                break;

                            case Operation.ImportProfiles:
                                WorkerBee.ImportProfiles(inputs, profileManager);
                                break;

                            case Operation.ExportProfiles:
                                WorkerBee.ExportProfiles(inputs, profileManager);
                                break;
                            // Any other enum value falls through and the program exits without
                            // doing anything.
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Unexpected error occurred:", true);
                    Trace.WriteLine(ex.ToString(), true);
                }
            }
            else
            {
                Trace.WriteLine("Invalid inputs specified", true);
                Trace.PrintHelp();
            }
        }
    }
}
