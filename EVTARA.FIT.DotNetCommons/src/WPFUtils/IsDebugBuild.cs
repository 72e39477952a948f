using System;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils {
    /// <summary>
    /// A markup extension to permit XAML to query whether we are a DEBUG build.  Useful for enabling or disabling
    /// certain extension on develop and release systems, but also within our XAML code.
    /// Example:  &lt;Button IsEnabled="{tools:IsDebugBuild}" ... /&gt; will disable the button if we aren't a debug XAML.
    /// </summary>
    [MarkupExtensionReturnType(typeof(bool))]
    public class IsDebugBuild : MarkupExtension {
        public static bool Value {
            get {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return Value;
        }
    }
}
