namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    using System.Windows.Controls;

    /// <summary>Used to space out a container. </summary>
    public class Spacer : Control
    {
        // Constructors
        #region Construction

        /// <summary>Initializes a new instance of the Spacer class.</summary>
        public Spacer()
            : base()
        {
        }
        #endregion
    }
}
