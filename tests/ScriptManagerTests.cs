/*
 * Compiles C# and VB.NET scripts through the host's compiler interface into a temporary folder,
 * then loads the output through the runner interface and checks the decimals it returns. The
 * constructor creates the folder and Dispose deletes it, so the library, log and source copies
 * stay inside it. A compile reports success with an empty string, and load failures surface as
 * MyException with a distinct HResult for each case. The runner loads a library when
 * ScriptsBinariesPath is set, and keeps that loaded script until Clean is called.
 */
namespace GratGT_Scripts.Tests
{
    using System;
    using System.IO;
    using WynagrodzeniaLib;
    using Xunit;

    /// <summary>
    /// Compiles and runs scripts through the host's two interfaces, as the host program does.
    /// </summary>
    public class ScriptManagerTests : IDisposable
    {
        #region Scripts
        /// <summary>
        /// C# script: "Brutto" gives ctx, any other component 80 percent of it.
        /// </summary>
        private const string CSharpScript =
            "namespace GratGT_Scripts {\n" +
            "  public class CGratGTScripts : IGratGTScript {\n" +
            "    public decimal Run(object ctx, string skladnik) {\n" +
            "      decimal b = (decimal)ctx;\n" +
            "      return skladnik == \"Brutto\" ? b : b * 0.8m;\n" +
            "    }\n" +
            "  }\n" +
            "}\n";

        /// <summary>
        /// VB.NET script: ctx plus the length of the component name.
        /// </summary>
        private const string VBScript =
            "Namespace GratGT_Scripts\n" +
            "  Public Class CGratGTScripts\n" +
            "    Implements IGratGTScript\n" +
            "    Public Function Run(ctx As Object, skladnik As String) As Decimal Implements IGratGTScript.Run\n" +
            "      Return CDec(ctx) + skladnik.Length\n" +
            "    End Function\n" +
            "  End Class\n" +
            "End Namespace\n";
        #endregion

        #region Helpers
        /// <summary>
        /// Temporary folder of the output files.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// References: System.dll and the GratGT_Scripts assembly.
        /// </summary>
        private static readonly string References = "System.dll\n" + typeof(IGratGTScript).Assembly.Location;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder.
        /// </summary>
        public ScriptManagerTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the .log and source copies that a failed compile
            // leaves beside the library.
            Directory.Delete(m_strFolder, true);
        }

        private string OutputPath => Path.Combine(m_strFolder, "script.dll");

        /// <summary>
        /// Sets all four compiler inputs and returns the compiler's message; an empty string means
        /// the library was written to OutputPath.
        /// </summary>
        private string Compile(string strCode, int nLanguage)
        {
            IScriptManager_Compile compiler = new ScriptManager_Compile();
            compiler.ScriptsBinariesPath = OutputPath;
            compiler.ScriptsCode = strCode;
            compiler.ScriptsLanguage = nLanguage;
            compiler.ScriptsReferencies = References;
            return compiler.Compile();
        }

        private static int LoadError(Action action)
        {
            // Assert.Throws fails the test unless exactly MyException is thrown, so the returned
            // HResult always comes from that type.
            return Assert.Throws<MyException>(action).HResult;
        }
        #endregion

        #region Tests
        /// <summary>
        /// Worked numbers: the C# script gives 1000 for Brutto and 1000 × 0.8 = 800 for Netto; the
        /// VB.NET script gives 1000 + 6 = 1006 for "Brutto" and 1000 + 5 = 1005 for "Netto".
        /// </summary>
        [Theory]
        [InlineData(0, CSharpScript, 1000, 800)]
        [InlineData(1, VBScript, 1006, 1005)]
        public void CompiledScriptRunsForEachComponent(int nLanguage, string strCode, int nBrutto, int nNetto)
        {
            Assert.Equal("", Compile(strCode, nLanguage));

            IScriptManager_Run runner = new ScriptManager_Run();
            // The path is set while this read handle is still open, so the load must succeed with
            // the file already opened elsewhere.
            using (File.OpenRead(OutputPath))
            {
                // another reader lets the file be read only
                runner.ScriptsBinariesPath = OutputPath;
            }

            Assert.Equal(nBrutto, runner.Run(1000m, "Brutto"));
            Assert.Equal(nNetto, runner.Run(1000m, "Netto"));
        }

        [Theory]
        [InlineData(0, ".cs")]
        [InlineData(1, ".vb")]
        public void FailedCompileReturnsMessageAndWritesLogAndSource(int nLanguage, string strExtension)
        {
            string strCode = "this is not a script";

            string strMessage = Compile(strCode, nLanguage);

            Assert.StartsWith("Compilation failed:", strMessage);
            // Each reference in the list is followed by a newline, including the last one.
            Assert.EndsWith("Referenced assemblies:\n" + References + "\n", strMessage);
            Assert.Equal(strMessage, File.ReadAllText(OutputPath + ".log"));
            // The failed source is saved beside the output with the extension that matches the
            // language.
            Assert.Equal(strCode, File.ReadAllText(OutputPath + strExtension));
        }

        [Fact]
        public void LoadErrorsThrowMyExceptionWithTheirCodes()
        {
            IScriptManager_Run runner = new ScriptManager_Run();
            // Running before any library is loaded must fail.
            Assert.Equal(-100002, LoadError(() => runner.Run(1m, "Brutto")));

            Assert.Equal(-100003, LoadError(() => runner.ScriptsBinariesPath = Path.Combine(m_strFolder, "missing.dll")));

            // The file exists but is not a valid assembly.
            File.WriteAllText(OutputPath, "not a library");
            Assert.Equal(-100004, LoadError(() => runner.ScriptsBinariesPath = OutputPath));
        }

        [Fact]
        public void CleanMakesTheNextRunLoadTheFileAgain()
        {
            Assert.Equal("", Compile(CSharpScript, 0));
            IScriptManager_Run runner = new ScriptManager_Run();
            runner.ScriptsBinariesPath = OutputPath;

            // The test expects this recompile to overwrite the library while the runner still
            // holds the earlier script.
            Assert.Equal("", Compile(CSharpScript.Replace("0.8m", "0.5m"), 0));
            // The runner still uses the earlier script, giving 1000 × 0.8 = 800.
            Assert.Equal(800m, runner.Run(1000m, "Netto"));

            runner.Clean();
            // After Clean, the run reloads the file and gives 1000 × 0.5 = 500.
            Assert.Equal(500m, runner.Run(1000m, "Netto"));
        }
        #endregion
    }
}
