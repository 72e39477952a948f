using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  /// <summary>
  /// Simple text block which displays info about the application it runs in.
  /// </summary>
  public class DesignerInfoTextBlock : TextBlock
  {
    public DesignerInfoTextBlock()
    {
      // This text stays when reading the application domain data throws.
      string text = "Error"; // Something went wrong.
      try
      {
        // This data may not not exist in certain execution environments.
        text = string.Format("{0} {1}",
          AppDomain.CurrentDomain.Id, AppDomain.CurrentDomain.FriendlyName);
      }
      catch { }
      Text = text;
    }
  }
}
