using System.Xml;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A generic version of INotifyPropertyChanged whose event carries a typed property identifier
    /// </summary>
    /// <typeparam name="T">The type used to identify the changed property</typeparam>
    public interface INotifyPropertyChanged<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Hides the untyped PropertyChanged inherited from INotifyPropertyChanged; implementers
        /// must provide both events.
        /// </summary>
        event PropertyChangedEventHandler<T> PropertyChanged;
    }

    /// <summary>
    /// <para>The delegate signature to be hit by the ProcessString method.</para>
    /// <para>The text parameter is the text before text formatting standards have been applied.</para>
    /// </summary>
    /// <param name="e">The XmlElement containing the text to be processed.</param>
    /// <param name="text">The contents of the xmlElement that are about to be modified.</param>
    /// <returns>Should return true, unless the text has been modified, then it should retun false</returns>
    public delegate bool ProcessStringCallback(XmlElement e, ref string text);

    /// <summary>
    /// The signature for a PropertyChanged event for a NotifyPropertyChanged subclass
    /// </summary>
    public delegate void PropertyChangedEventHandler<T>(object sender, PropertyChangedEventArgs<T> args);

    /// <summary>
    /// The type of remoting that can be used by Roles.
    /// </summary>
    public enum RemotingMode
    {
        /// <summary>
        /// Remoting is disabled
        /// </summary>
        None,
        /// <summary>
        /// This object is a server for remoting purposes
        /// </summary>
        Server,
        /// <summary>
        /// This object is a client for remoting purposes
        /// </summary>
        Client
    }

    /// <summary>
    /// How to behave when formatting a message with an error.
    /// </summary>
    public enum FormatErrorBehavior
    {
        /// <summary>
        /// Simply return the string (minus completion markup if it exists)
        /// </summary>
        ReturnString,
        /// <summary>
        /// Throw the error in an exception.
        /// </summary>
        ThrowException
    }

    /// <summary>
    /// How to behave when a key is not found in a dictionary
    /// </summary>
    public enum KeyNotFoundBehavior
    {
        /// <summary>
        /// Simply return the key
        /// </summary>
        ReturnKey,
        /// <summary>
        /// Throw an exception.
        /// </summary>
        ThrowException
    }
}
