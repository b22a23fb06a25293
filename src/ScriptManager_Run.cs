namespace GratGT_Scripts
{
    using System;
    using System.IO;
    using System.Reflection;
    using WynagrodzeniaLib;

    /// <summary>
    /// Carries a numeric HResult so the error code reaches COM callers.
    /// </summary>
    public class RunException : Exception
    {
        public RunException(int hr)
        {
            this.HResult = hr;
        }
    }

    /// <summary>
    /// The HResult values thrown by ScriptManager_Run are negative codes, such as -100002 when no
    /// script object exists.
    /// </summary>
    public class MyException : Exception
    {
        public MyException(int hr)
        {
            this.HResult = hr;
        }
    }

    /// <summary>
    /// Loads a compiled script library and forwards Run calls to its GratGT_Scripts.CGratGTScripts
    /// instance through IGratGTScript.
    /// </summary>
    public class ScriptManager_Run : IScriptManager_Run
    {
        #region constructor
        /// <summary>
        /// Construct new object. 
        /// </summary>
        public ScriptManager_Run()
        {
            // Null means not loaded yet; Run creates the object lazily on first use.
            m_scriptObj = null;
        }

        /// <summary>
        /// Destroy current ScriptManager object.
        /// </summary>
        ~ScriptManager_Run()
        {
            m_scriptObj = null;
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Run GT script with context.
        /// </summary>
        public decimal Run(object ctx, string bstrSkladnik)
        {
            // If script object is null, create a script object.
            if (m_scriptObj == null)
            {
                // Creation is retried on every call while the object is null, so a missing or
                // broken library file is retried each time Run is called.
                CreateScriptObject();
            }

            // If script object is still null
            if (m_scriptObj == null)
            {
                // CreateScriptObject swallows every exception, so a null object here is the only
                // sign that loading or instantiation failed.
                throw (new MyException(-100002));
            }

            // Execute the script object
            return m_scriptObj.Run(ctx, bstrSkladnik);
        }
        #endregion

        #region Public properties
        #region ScriptsBinariesPath
        /// <summary>
        /// The path of the binaries file. Setting a path to a file that
        /// does not exist throws MyException.
        /// </summary>
        public string ScriptsBinariesPath
        {
            get
            {
                return m_strScriptsBinariesPath;
            }
            set
            {
                // Set the new path
                m_strScriptsBinariesPath = value;

                // If file does not exist
                if (!File.Exists(m_strScriptsBinariesPath))
                {
                    // The path is stored before the existence check, so a later Run still tries
                    // this path even after the exception.
                    throw (new MyException(-100003));

                }


                // Create a script object
                CreateScriptObject();


                // If script object is still null
                if (m_scriptObj == null)
                {
                    // Setting the path always reloads the assembly, and each load adds another
                    // copy to the application domain.
                    throw (new MyException(-100004));
                }
            }
        }
        #endregion
        #endregion

        #region Private functions
        /// <summary>
        /// Clean the allocated spaces
        /// </summary>
        public void Clean()
        {
            // Destroys the script object
            m_scriptObj = null;
        }

        /// <summary>
        /// Create an instance of CGratGTScripts class.
        /// </summary>
        public void CreateScriptObject()
        {
            // Clear the script object
            m_scriptObj = null;

            // Any failure (missing file, bad image, missing type, wrong interface) is swallowed
            // and leaves m_scriptObj null; callers detect it through the null check.
            try
            {
                // Open the assemby file name
                System.IO.FileStream file = new System.IO.FileStream(m_strScriptsBinariesPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                // get the file length
                int nLength = (int)file.Length;

                // create boffer
                Byte[] buffer = new Byte[nLength];

                // read from file and store in buffer
                file.Read(buffer, 0, nLength);

                // close the file
                file.Close();

                // create an assembly from the given buffer
                System.Reflection.Assembly a = System.Reflection.Assembly.Load(buffer);

                // create a CGratGTScripts object
                m_scriptObj = (IGratGTScript)a.CreateInstance("GratGT_Scripts.CGratGTScripts");


            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// binaries path
        /// </summary>
        private string m_strScriptsBinariesPath;

        /// <summary>
        /// script object
        /// </summary>
        private IGratGTScript m_scriptObj;
        #endregion
    }
}
