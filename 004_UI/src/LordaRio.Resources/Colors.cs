/*
 * Maps named UI surfaces to colors read from the product's customization resources, and falls back
 * to a system or fixed color when a setting is absent or cannot be used. Each public property
 * passes its own resource path and default to GetColor. GetColor runs on every access because
 * nothing is cached here, so a property reflects whatever ProductManager.ReadResource returns at
 * the moment it is read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
  public static class Colors
  {
    /// <summary>
    /// Resolves a color in steps. An empty path, design mode, a failed read and an empty value each
    /// return defaultColor. Otherwise the text is parsed first as an HTML color and then as a known
    /// color name.
    /// </summary>
    private static Color GetColor(string xmlPath, Color defaultColor)
    {
      if (string.IsNullOrEmpty(xmlPath) || CommonUtils.IsDesignMode)
      {
        return defaultColor;
      }
      string resourceValue;
      if (!ProductManager.ReadResource(xmlPath, out resourceValue))
      {
        return defaultColor;
      }
      if (string.IsNullOrEmpty(resourceValue))
      {
        return defaultColor;
      }

      // Holds the fallback in case both parsers below reject the text.
      Color result = defaultColor;
      try
      {
        // Accepts forms such as "#FF0000" or an HTML color name. Unparsable text throws, the
        // exception is swallowed, and the name lookup below gets its turn.
        return ColorTranslator.FromHtml(resourceValue);
      }
      catch (Exception) { }
      try
      {
        Color named = Color.FromName(resourceValue);
        // Color.FromName does not fail on an unknown name; it returns a color that is not a known
        // color. This check keeps input such as "NoSuchColor" from replacing the default, so that
        // input ends at defaultColor.
        if (named.IsKnownColor)
        {
          result = named;
        }
      }
      catch (Exception) { }

      return result;
    }
    /// <summary>
    /// Each property below pairs one resource path with its fallback. Every fallback is a
    /// SystemColors value except those of ButtonBackColor and LinkColor, so an unset option tracks
    /// the system color scheme.
    /// </summary>
    public static Color TreeBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/TreeBackColor", SystemColors.Window);
      }
    }
    public static Color MessagesBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/MessagesBackColor", SystemColors.Window);
      }
    }
    public static Color PreviewBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/PreviewBackColor", SystemColors.Window);
      }
    }
    public static Color PreviewHeaderBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/PreviewHeaderBackColor", SystemColors.Window);
      }
    }
    public static Color ListBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/ListBackColor", SystemColors.Window);
      }
    }
    public static Color FormBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/FormBackColor", SystemColors.Control);
      }
    }
    public static Color ToolbarBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/ToolbarBackColor", SystemColors.Control);
      }
    }
    public static Color StatusBarBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/StatusBarBackColor", SystemColors.Control);
      }
    }
    public static Color TabBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/TabBackColor", SystemColors.Window);
      }
    }
    public static Color MenuBarBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/MenuBarBackColor", SystemColors.Control);
      }
    }
    public static Color MenuItemsBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/MenuItemsBackColor", SystemColors.Control);
      }
    }
    public static Color SearchControlBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/SearchControlBackColor", SystemColors.Window);
      }
    }
    public static Color TextBoxBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/TextBoxBackColor", SystemColors.Window);
      }
    }
    public static Color TextBoxDisabledBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/TextBoxDisabledBackColor", SystemColors.Control);
      }
    }
    public static Color EsDiagnosticsBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/EsDiagnosticsBackColor", SystemColors.Window);
      }
    }
    public static Color ActiveTabColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/ActiveTabColor", SystemColors.Window);
      }
    }
    public static Color InactiveTabColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/InactiveTabColor", SystemColors.Menu);
      }
    }
    public static Color RtfPreviewBackColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/RtfPreviewBackColor", SystemColors.Window);
      }
    }

    public static Color ButtonBackColor
    {
      get
      {
        // When visual styles are on, the fallback is Color.Transparent; otherwise it is
        // SystemColors.ButtonFace. The choice is made on each read.
        Color d_color = (Application.RenderWithVisualStyles) ? Color.Transparent : SystemColors.ButtonFace;
        return GetColor("Options/Customization/Colors/ButtonBackColor", d_color);
      }
    }

    public static Color FontColor
    {
      get
      {
        return GetColor("Options/Customization/Colors/FontColor", SystemColors.ControlText);
      }
    }

    public static Color LinkColor
    {
      get
      {
        // Falls back to the fixed Color.Blue, which does not follow the system scheme.
        return GetColor("Options/Customization/Colors/LinkColor", Color.Blue);
      }
    }
  }
}
