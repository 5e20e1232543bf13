namespace Briravex.PPI.Common
{
    /// <summary>
    /// Program inputs class.
    /// This class parses the inputs and does some basic 
    /// error checking also.
    /// </summary>
    public class ProgramInputs
    {
        private string url;
        /// <summary>
        /// Gets the path to the SharePoint Site
        /// </summary>
        public string Url
        {
            get
            {
                return this.url;
            }
        }

        private string fileName;
        /// <summary>
        /// Gets the filename (fullpath)
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        private bool isValid = false;
        /// <summary>
        /// Gets whether the inputs to the program are valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.isValid;
            }
        }

        /// <summary>
        /// Unspecified marks that no operation switch has been seen yet; SetOperation relies on
        /// this to accept only the first one.
        /// </summary>
        private Operation currentOperation = Operation.Unspecified;
        /// <summary>
        /// Gets the current operation as specified by the inputs
        /// By default it will be Unspecified
        /// </summary>
        public Operation CurrentOperation
        {
            get
            {
                return this.currentOperation;
            }
        }

        /// <summary>
        /// Sets the operation
        /// </summary>
        /// <param name="newOperation">The new operation</param>
        /// <returns>True if done, False if operation already existings</returns>
        private bool SetOperation(Operation newOperation)
        {
            // A second operation switch prints an error, and the constructor then returns with
            // IsValid still false.
            if (currentOperation == Operation.Unspecified)
            {
                currentOperation = newOperation;
                return true;
            }
            else
            {
                Trace.WriteLine("Cannot specify two kinds of operations in one run", true);
                return false;
            }
        }

        /// <summary>
        /// Instantiates the class with user specified inputs
        /// </summary>
        /// <param name="args">The array of the input strings</param>
        public ProgramInputs(string[] args)
        {
            // With no arguments, or with -help first, only help is printed; IsValid stays false,
            // so the caller can tell that no work was asked for.
            if (args.Length == 0)
            {
                Trace.PrintHelp();
                return;
            }
            else if (args[0] == "-help")
            {
                Trace.PrintHelp();
                return;
            }
            else if ((args[0] != "-url") && (args[0] != "-importproperties") && (args[0] != "-exportproperties") && (args[0] != "-importprofiles") && (args[0] != "-exportprofiles") && (args[0] != "-filename"))
            {
                // Switches are compared case-sensitively, so a first argument like "-URL" ends up
                // here.
                Trace.WriteLine("Invalid inputs specified", true);
                Trace.PrintHelp();
                return;
            }
            else
            {
                // After the first-argument check, switches may come in any order.
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-url":
                            // A switch without a value returns with IsValid still false.
                            if (i + 1 == args.Length)
                                return;
                            this.url = args[i + 1];
                            i++;
                            break;
                        case "-importproperties":
                            if (!this.SetOperation(Operation.ImportProperties))
                                return;
                            break;
                        case "-exportproperties":
                            if (!this.SetOperation(Operation.ExportProperties))
                                return;
                            break;
                        case "-importprofiles":
                            if (!this.SetOperation(Operation.ImportProfiles))
                                return;
                            break;
                        case "-exportprofiles":
                            if (!this.SetOperation(Operation.ExportProfiles))
                                return;
                            break;
                        case "-filename":
                            if (i + 1 == args.Length)
                                return;
                            this.fileName = args[i + 1];
                            i++;
                            break;
                        default:
                            Trace.WriteLine("Invalid operation specified to the program, exiting...", false);
                            break;
                    }
                }
                // Reached only when no second operation switch caused an early return.
                this.isValid = true;
            }
        }
    }
}
