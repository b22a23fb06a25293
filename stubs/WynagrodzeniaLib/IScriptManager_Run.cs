// Stand-in for the host program's COM type library WynagrodzeniaLib, which is not in this
// repository: a plain C# interface with the members that ScriptManager_Run implements.
namespace WynagrodzeniaLib
{
    /// <summary>
    /// The host's interface of the script runner.
    /// </summary>
    public interface IScriptManager_Run
    {
        /// <summary>
        /// Run the loaded script with a context and a component name.
        /// </summary>
        decimal Run(object ctx, string bstrSkladnik);

        /// <summary>
        /// The path of the binaries file; setting it loads the script library.
        /// </summary>
        string ScriptsBinariesPath { get; set; }

        /// <summary>
        /// Drop the loaded script object.
        /// </summary>
        void Clean();
    }
}
