using FastVSL.Core.Data.Formatters;
using JetBrains.Annotations;
using UnityEngine;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Class holding the data context

    /// <summary>
    /// Holds the formatter manager the containers use to store data.
    /// </summary>
    public class Context
    //------------------------------------------------------------------------------
    {
        #region Public Static Properties and Fields
        //------------------------------------------------------------------------------
        [NotNull]
        public static Context CurrentContext { get { return _currentContext ?? _defaultContext; } set { _currentContext = value; } }
        /// <summary>
        /// While this is unset, or after null is assigned, CurrentContext returns DefaultContext.
        /// </summary>
        private static Context _currentContext;

        [NotNull]
        public static Context DefaultContext { get { return _defaultContext; } }
        private static readonly Context _defaultContext = new Context();
        #endregion

        #region External Properties
        //------------------------------------------------------------------------------
        [NotNull]
        public IFormatterManager CurrentFormatterManager { get { return _currentFormatterManager; } set { _currentFormatterManager = value; } }
        /// <summary>
        /// Each Context owns its own manager. Assigning a new manager drops the PNG registration
        /// made in the constructor.
        /// </summary>
        private IFormatterManager _currentFormatterManager = new FormatterManager();
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        public Context()
        {
            // Register adds to a Dictionary, so registering Texture2D again on this manager
            // throws. Replacing the formatter needs Unregister<Texture2D>() first.
            _currentFormatterManager.Register<Texture2D>(new PngFormatter());            //In android a texture can be serialized only as PNG
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
