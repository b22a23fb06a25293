/*
 * Compiles a source string held in this object's properties into a class library on disk, using
 * the C# compiler when the language value is 0 and the Visual Basic compiler for any other value.
 * Callers set the code, output path, language and references through the properties, which store
 * values without checks, and then call Compile. Compile returns an empty string on success, the
 * collected compiler messages on failure, or an exception's message if any step throws. When
 * compilation reports messages, it also writes a log and a copy of the source next to the output
 * path.
 */
namespace GratGT_Scripts
{
    using System;
    using System.IO;
    using System.CodeDom.Compiler;
    using WynagrodzeniaLib;
    using Microsoft.CSharp;
    using Microsoft.VisualBasic;

    public class ScriptManager_Compile : IScriptManager_Compile
    {
        #region constructors
        /// <summary>
        /// Construct new object. 
        /// </summary>
        public ScriptManager_Compile()
        {
        }
        #endregion

        #region Public properties
        #region ScriptsBinariesPath
        /// <summary>
        /// The path of the binaries file.
        /// </summary>
        public string ScriptsBinariesPath
        {
            get 
            {
                return m_strScriptsBinariesPath;
            }
            set 
            {
                m_strScriptsBinariesPath = value;
            }
        }
        #endregion
        #region ScriptsCode
        /// <summary>
        /// The code to be compiled
        /// </summary>
        public string ScriptsCode
        {
            get 
            {
                return m_strScriptsCode;
            }
            set 
            {
                m_strScriptsCode = value;
            }
        }
        #endregion
        #region ScriptsLanguage
        /// <summary>
        /// Scripts language. Possible values are : 
        /// - 0 : C#
        /// - 1 : VB.NET
        /// </summary>
        public int ScriptsLanguage
        {
            get 
            {
                return m_nScriptsLanguage;
            }
            set 
            {
                // No range check is made here; Compile treats 0 as C# and every other number, such
                // as 1 or 7, as Visual Basic.
                m_nScriptsLanguage = value;
            }
        }
        #endregion
        #region ScriptsReferencies
        /// <summary>
        /// referencies given as a
        /// \n seperated string
        /// </summary>
        public string ScriptsReferencies
        {
            get 
            {
                return m_strScriptsReferencies;
            }
            set 
            {
                m_strScriptsReferencies = value;
            }
        }
        #endregion
        #endregion

        #region Public functions
        /// <summary>
        /// Compile a script
        /// </summary>
        /// <returns>
        /// the message from the compilation. If it returns an empty strings,
        /// compilation succeed. Otherwise compilation failed.
        /// </returns>
        public string Compile()
        {
            // The code, path and language are copied into locals, while the reference list is read
            // from its field directly further down.
            string strScriptsCode = m_strScriptsCode;
            string strScriptsBinariesPath = m_strScriptsBinariesPath;
            int nScriptsLanguage = m_nScriptsLanguage;

            try
            {
                // Create a new set of compiler parameters
                CompilerParameters CompilerParams = new CompilerParameters();

                // Generate a class library file
                CompilerParams.OutputAssembly = strScriptsBinariesPath;
                CompilerParams.IncludeDebugInformation = false;
                CompilerParams.GenerateExecutable = false;
                // With GenerateInMemory off, the assembly is written to the file named by
                // OutputAssembly rather than only loaded into this process.
                CompilerParams.GenerateInMemory = false;
                CompilerParams.WarningLevel = 2;
                CompilerParams.TreatWarningsAsErrors = false;

                // Add assembly reference
                string strReferencedAssemblies = "";
                // A null reference string throws here and ends up as the returned exception
                // message. Splitting "a.dll\n\nb.dll" gives three entries, and the empty middle
                // one is skipped by the length check below.
                string[] strReferences = m_strScriptsReferencies.Split('\n');
                for (int i = 0; i < strReferences.Length; i++)
                {
                    string strReference = strReferences[i];

                    // add referrenced assembly
                    if (strReference.Length >= 1)
                    {
                        CompilerParams.ReferencedAssemblies.Add(strReference);

                        // Only references actually added are collected, and the list is used only
                        // in the failure message.
                        strReferencedAssemblies += strReference + "\n";
                    }
                }

                // Invoke compilation
                CompilerResults cr;
                if (nScriptsLanguage == 0)
                {
                    CSharpCodeProvider c = new CSharpCodeProvider();

                    cr = c.CompileAssemblyFromSource(CompilerParams, new string[] { strScriptsCode });
                }
                else
                {
                    VBCodeProvider vb = new VBCodeProvider();

                    cr = vb.CompileAssemblyFromSource(CompilerParams, new string[] { strScriptsCode });
                }

                // If compilation failed, return the error
                if (cr.Errors.Count > 0)
                {
                    // Collect compilation errors.
                    string strErrorMsg = "Compilation failed:";
                    // The Errors collection holds warnings as well as errors, so any reported
                    // message at warning level 2 leads into this branch and its non-empty return.
                    foreach (CompilerError ce in cr.Errors)
                    {
                        strErrorMsg += "\n\n" + ce.ToString();
                    }

                    // The message lists the compiler entries, each separated by blank lines, and
                    // then the added references, one per line.
                    strErrorMsg += "\n\n\nReferenced assemblies:\n" + strReferencedAssemblies;

                    // For an output path "out.dll" the log goes to "out.dll.log"; FileMode.Create
                    // overwrites an earlier log. If writing fails, the catch below returns that
                    // exception's message instead of the compiler messages.
                    FileStream log_file = new FileStream(strScriptsBinariesPath + ".log", System.IO.FileMode.Create);
                    StreamWriter log_writer = new StreamWriter(log_file);

                    log_writer.Write(strErrorMsg);
                    log_writer.Close();


                    // The failed source is saved beside the output, e.g. "out.dll.cs" for C# or
                    // "out.dll.vb" otherwise, replacing any earlier copy.
                    FileStream file = new FileStream(strScriptsBinariesPath + (nScriptsLanguage == 0 ? ".cs" : ".vb"), System.IO.FileMode.Create);
                    StreamWriter writer = new StreamWriter(file);

                    writer.Write(strScriptsCode);
                    writer.Close();

                    return strErrorMsg;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a null code string or an output path that cannot be
                // written, is reported as a non-empty string, so callers see it the same way as a
                // compile failure.
                return e.Message;
            }

            // Reached only when the compiler reported no messages at all; the empty string is the
            // success signal.
            return "";
        }
        #endregion

        #region Private members
        /// <summary>
        /// binaries path
        /// </summary>
        private string m_strScriptsBinariesPath;

        /// <summary>
        /// scripts code
        /// </summary>
        private string m_strScriptsCode;

        /// <summary>
        /// scripts language : C# or Visual Basic
        /// </summary>
        private int m_nScriptsLanguage;

        /// <summary>
        /// scripts referencies
        /// </summary>
        private string m_strScriptsReferencies;


        #endregion
    }
}
