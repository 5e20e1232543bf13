/*
 * Checks how ProgramInputs reads a command line: which operation it picks, and when it refuses the
 * line or prints help instead. Each case builds its inputs through Parse, which also captures
 * whatever the constructor prints, so the tests can look for error and help text.
 */
using System;
using System.IO;
using Briravex.PPI.Common;
using Xunit;

namespace Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// Console.Out is swapped for a StringWriter and put back in finally, so a constructor that
        /// throws does not leave later writes going into this capture. The text printed during
        /// parsing is returned.
        /// </summary>
        private static string Parse(string[] args, out ProgramInputs inputs)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                inputs = new ProgramInputs(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Theory]
        [InlineData("-importproperties", Operation.ImportProperties)]
        [InlineData("-exportproperties", Operation.ExportProperties)]
        [InlineData("-importprofiles", Operation.ImportProfiles)]
        [InlineData("-exportprofiles", Operation.ExportProfiles)]
        public void ValidLineInAnyOrderGivesItsOperation(string operationSwitch, Operation operation)
        {
            ProgramInputs inputs;
            // The operation switch sits between the other switches, so a pass shows that switch
            // order does not matter.
            Parse(new[] { "-filename", "out.xml", operationSwitch, "-url", "http://moss2007" }, out inputs);
            Assert.True(inputs.IsValid);
            Assert.Equal("http://moss2007", inputs.Url);
            Assert.Equal("out.xml", inputs.FileName);
            Assert.Equal(operation, inputs.CurrentOperation);
        }

        [Fact]
        public void SecondOperationIsRefused()
        {
            ProgramInputs inputs;
            // Both operation switches are read, so the second one makes the line invalid and
            // prints the error.
            string output = Parse(new[] { "-url", "http://moss2007", "-exportprofiles", "-importprofiles" }, out inputs);
            Assert.False(inputs.IsValid);
            Assert.Contains("** ERR:Cannot specify two kinds of operations in one run", output);
        }

        [Theory]
        [InlineData()]
        [InlineData("-help")]
        [InlineData("-URL", "http://moss2007")]
        public void NoWorkAskedPrintsHelp(params string[] args)
        {
            ProgramInputs inputs;
            string output = Parse(args, out inputs);
            Assert.False(inputs.IsValid);
            Assert.Contains("Profile Property Manager - Help", output);
        }
    }
}
