// Stand-in for the host program's COM type library WynagrodzeniaLib, which is not in this
// repository: a plain C# interface with the members that ScriptManager_Compile implements.
namespace WynagrodzeniaLib
{
    /// <summary>
    /// The host's interface of the script compiler.
    /// </summary>
    public interface IScriptManager_Compile
    {
        /// <summary>
        /// The path of the binaries file.
        /// </summary>
        string ScriptsBinariesPath { get; set; }

        /// <summary>
        /// The code to be compiled.
        /// </summary>
        string ScriptsCode { get; set; }

        /// <summary>
        /// Scripts language: 0 for C#, any other value for VB.NET.
        /// </summary>
        int ScriptsLanguage { get; set; }

        /// <summary>
        /// References given as a \n separated string.
        /// </summary>
        string ScriptsReferencies { get; set; }

        /// <summary>
        /// Compile a script; an empty string means success.
        /// </summary>
        string Compile();
    }
}
