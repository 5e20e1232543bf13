/*
 * Writes all of the program's console output: plain messages, messages with an error prefix, and a
 * fixed help text. Every overload ends in Write, so errors also go to standard output through
 * Console.Write rather than standard error.
 */
using System;

namespace Briravex.PPI.Common
{
    public static class Trace
    {
        public static void Write(string message)
        {
            Console.Write(message);
        }

        public static void WriteLine(string message)
        {
            Write(message);
            // A bare "\n" is written instead of Environment.NewLine, so line endings are the same
            // on every platform.
            Write("\n");
        }

        public static void WriteLine(string message, bool isError)
        {
            // The prefix has no trailing space, so WriteLine("Bad", true) prints "** ERR:Bad".
            if (isError)
                Write("** ERR:");
            WriteLine(message);
        }

        public static void PrintHelp()
        {
            // In this verbatim string each doubled quote prints as one quote, so the samples show
            // as Name="". The one-argument WriteLine adds no error prefix and appends a final
            // newline.
            WriteLine(@"
=================================================
Profile Property Manager - Help
=================================================

Usage: ProfilePropertyMgr -url <UrlToWeb> -filename <FileName> -importproperties
       ProfilePropertyMgr -url <UrlToWeb> -filename <FileName> -exportproperties
       ProfilePropertyMgr -url <UrlToWeb> -filename <FileName> -importprofiles
       ProfilePropertyMgr -url <UrlToWeb> -filename <FileName> -exportprofiles

or 

       ProfilePropertyMgr -help

*********** Used For ***********
Export Profile properties from SharePoint to an XML file.
Import Profile properties from an XML file to SharePoint.

*********** Required Parameters are: ***********
-url <UrlToWeb>
-filename <FileName.xml>

*********** XML File structure Properties: ***********
<Properties>
  <Property>
    <PropertyInfo Name="""" Type="""" Data="""" />
    <PropertyInfo ..>
    ...
  </Property>
  <Property>...</Property>
  ...
</Properties>

*********** XML File structure Profiles: ***********
<Profiles>
  <Profile>
    <Property Name="""" Value=""""/>


*********** Sample usage: ***********
ProfilePropertyMgr -url http://moss2007 -filename output.xml -exportproperties
ProfilePropertyMgr -url http://moss2007 -filename input.xml -importproperties
ProfilePropertyMgr -url http://moss2007 -filename output.xml -exportprofiles
ProfilePropertyMgr -url http://moss2007 -filename input.xml -importprofiles

Take notice of the casing of your input operation.....

                ");
        }
    }
}
