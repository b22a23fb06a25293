namespace GratGT_Scripts.Example
{
    using System;
    using System.IO;
    using WynagrodzeniaLib;

    /// <summary>
    /// Does the host program's part: compiles a script file, loads the library and runs the script
    /// for each component name.
    /// </summary>
    public static class Program
    {
        #region Public functions
        /// <summary>
        /// Usage: &lt;script file&gt; &lt;component name&gt;...
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: <script file> <component name>...");
                return 1;
            }

            string strScriptFile = args[0];
            string strBinariesPath = Path.ChangeExtension(strScriptFile, ".dll");

            // Compile the script into a library beside it
            IScriptManager_Compile compiler = new ScriptManager_Compile();
            compiler.ScriptsCode = File.ReadAllText(strScriptFile);
            compiler.ScriptsLanguage = Path.GetExtension(strScriptFile) == ".vb" ? 1 : 0;
            compiler.ScriptsBinariesPath = strBinariesPath;
            compiler.ScriptsReferencies = "System.dll\n" + typeof(IGratGTScript).Assembly.Location;

            string strMessage = compiler.Compile();
            if (strMessage != "")
            {
                Console.WriteLine(strMessage);
                return 1;
            }

            // Load the library and run each component, with the arguments as context
            try
            {
                IScriptManager_Run runner = new ScriptManager_Run();
                runner.ScriptsBinariesPath = strBinariesPath;

                for (int i = 1; i < args.Length; i++)
                {
                    Console.WriteLine(args[i] + ": " + runner.Run(args, args[i]));
                }
            }
            catch (MyException e)
            {
                Console.WriteLine("MyException, HResult " + e.HResult);
                return 2;
            }

            return 0;
        }
        #endregion
    }
}
