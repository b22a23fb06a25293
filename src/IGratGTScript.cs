namespace GratGT_Scripts
{
    using System;

    /// <summary>
    /// Interface of a script object
    /// </summary>
    public interface IGratGTScript
    {
        /// <summary>
        /// Run a script object.
        /// </summary>
        /// <param name="ctx">
        /// context
        /// </param>
        /// <param name="skladnik">
        /// name
        /// </param>
        decimal Run(object ctx, String skladnik);
    }
}
