// Does the host's part for the effect: loads it, sets its inputs, prints what the host would show
// and renders an image.
// Usage: SpotCenter.Example.exe in.png out.png [--culture NAME] [--select x,y,w,h]... [--primary RRGGBB] [Name=Value]...
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.Rendering;

namespace SpotCenterEffect.Example
{
  public static class Program
  {
    /// <summary>
    /// Arguments 0 and 1 are the input and output paths, and options are read from index 2 on. An
    /// option that takes a value consumes the next argument through ++i, so an option given last
    /// with no value throws. Name=Value settings are only collected here, in order. They are
    /// applied in Run, after the property collection exists.
    /// </summary>
    public static int Main(string[] args)
    {
      List<Rectangle> selection = new List<Rectangle>();
      List<string> settings = new List<string>();
      // The default primary colour is opaque black: FromOpaqueInt32(0) gives B, G and R of 0 with
      // A of 255.
      ColorBgra primary = ColorBgra.FromOpaqueInt32(0);
      for (int i = 2; i < args.Length; i++)
      {
        switch (args[i])
        {
          case "--culture":
            CultureInfo.CurrentUICulture = new CultureInfo(args[++i]);
            break;
          case "--select":
            // Takes x,y,width,height, so "--select 2,3,8,5" adds Rectangle(2, 3, 8, 5). The option
            // may repeat, and its rectangles together form the selection. Fewer than four numbers
            // throws.
            int[] r = Array.ConvertAll(args[++i].Split(','), int.Parse);
            selection.Add(new Rectangle(r[0], r[1], r[2], r[3]));
            break;
          case "--primary":
            // Parses hex, so "FF0000" gives 0xFF0000, which is R 255, G 0 and B 0, with alpha
            // forced to 255.
            primary = ColorBgra.FromOpaqueInt32(Convert.ToInt32(args[++i], 16));
            break;
          default:
            settings.Add(args[i]);
            break;
        }
      }
      // The effect's type reads the culture when it is first touched, which is in Run.
      return Run(args[0], args[1], selection.ToArray(), primary, settings);
    }

    private static int Run(string input, string output, Rectangle[] selection, ColorBgra primary, List<string> settings)
    {
      PluginSupportInfoAttribute attribute = (PluginSupportInfoAttribute)Attribute.GetCustomAttribute(typeof(SpotCenterEffectPlugin), typeof(PluginSupportInfoAttribute));
      // Reads the attribute off the effect class and creates the info type it names, as the host
      // does.
      IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(attribute.Type);
      Console.WriteLine("Plug-in: " + info.DisplayName + " by " + info.Author + ", version " + info.Version);
      Console.WriteLine(info.Copyright + ", " + info.WebsiteUri);
      // A plug-in browser reads these by their names.
      foreach (string name in new[] { "plugin_browser_Keywords", "plugin_browser_Description" })
      {
        // These members are not on IPluginSupportInfo, so they are found by reflection on the
        // instance's runtime type.
        Console.WriteLine(name + ": " + info.GetType().GetProperty(name).GetValue(info));
      }

      SpotCenterEffectPlugin effect = new SpotCenterEffectPlugin();
      Console.WriteLine("Menu: " + effect.SubMenuName + " > " + effect.Name + ", icon " + effect.Image.Width + "x" + effect.Image.Height);

      // The host renders into a copy of the source.
      Surface src;
      Surface dst;
      using (Bitmap bitmap = new Bitmap(input))
      {
        // Two surfaces from one bitmap make dst start as a copy of src. The effect reads src and
        // writes dst, and pixels it does not draw keep their source values.
        src = ToSurface(bitmap);
        dst = ToSurface(bitmap);
      }
      // Must come before CreatePropertyCollection, because the effect's defaults come from the
      // environment; the tests show SpotColor starting as the primary colour.
      effect.EnvironmentParameters = new EffectEnvironmentParameters(primary, src, selection);
      PropertyCollection props = effect.CreatePropertyCollection();
      try
      {
        // Settings are applied in command-line order, and a later one wins. With the size link on,
        // SpotSizeX=5 also sets SpotSizeY. Any failure (unknown name, bad format, refused value)
        // stops with exit code 1 before anything is rendered.
        settings.ForEach(setting => Apply(props, setting));
      }
      catch (Exception e)
      {
        Console.Error.WriteLine("Refused: " + e.Message);
        return 1;
      }

      ControlInfo ui = effect.CreateConfigUI(props);
      PropertyCollection window = effect.CreateWindowProperties();
      Console.WriteLine();
      Console.WriteLine("Dialog: " + window[ControlInfoPropertyNames.WindowTitle].Value);
      foreach (Property property in props)
      {
        PropertyControlInfo control = ui.FindControlForPropertyName(property.Name);
        object label = control.ControlValues[ControlInfoPropertyNames.DisplayName];
        // A control whose label is empty is printed by its Description instead; the tests show
        // this for the SpotSizes link box. "".Equals also copes with a null label.
        if ("".Equals(label))
        {
          label = control.ControlValues[ControlInfoPropertyNames.Description];
        }
        // Vectors print as "x,y" in the invariant culture and colours as six hex digits, the same
        // forms Apply accepts. For example, 0x0A141E prints as 0A141E.
        object value = property is DoubleVectorProperty
          ? string.Format(CultureInfo.InvariantCulture, "{0},{1}", ((DoubleVectorProperty)property).Value.First, ((DoubleVectorProperty)property).Value.Second)
          : control.ControlType == PropertyControlType.ColorWheel ? ((int)property.Value).ToString("X6")
          : property.Value;
        Console.WriteLine("  " + label + " [" + control.ControlType + "]: " + value);
        // Only choice controls have value names. Others print nothing here, and the current choice
        // is marked "o".
        foreach (KeyValuePair<object, string> choice in control.ValueDisplayNames)
        {
          Console.WriteLine("    (" + (choice.Key.Equals(property.Value) ? "o" : " ") + ") " + choice.Value);
        }
        object underlay;
        // Present only on controls where the effect set an underlay image.
        if (control.ControlValues.TryGetValue(ControlInfoPropertyNames.StaticImageUnderlay, out underlay))
        {
          Size size = ((ImageResource)underlay).Image.Size;
          Console.WriteLine("    over an image of " + size.Width + "x" + size.Height);
        }
      }
      Console.WriteLine("Help (" + window[ControlInfoPropertyNames.WindowHelpContentType].Value + "):");
      Console.WriteLine(window[ControlInfoPropertyNames.WindowHelpContent].Value);

      // The token wraps the same collection the settings went into. This call must precede Render,
      // which draws from what it stores.
      effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
      // There is one region of interest: the bounds of the selection clipped to the image, or the
      // whole image when no --select was given. For example, --select 2,3,8,5 on a 20x20 image
      // gives (2,3,8,5).
      effect.Render(new[] { effect.EnvironmentParameters.GetSelection(src.Bounds).GetBoundsInt() }, 0, 1);
      dst.CreateAliasedBitmap(dst.Bounds).Save(output, ImageFormat.Png);
      Console.WriteLine();
      Console.WriteLine("Wrote " + output);
      return 0;
    }

    /// <summary>
    /// Copies pixel by pixel through GetPixel, moving each ARGB channel into the matching ColorBgra
    /// field and keeping alpha.
    /// </summary>
    private static Surface ToSurface(Bitmap bitmap)
    {
      Surface surface = new Surface(bitmap.Width, bitmap.Height);
      for (int y = 0; y < bitmap.Height; y++)
      {
        for (int x = 0; x < bitmap.Width; x++)
        {
          Color c = bitmap.GetPixel(x, y);
          surface[x, y] = new ColorBgra { B = c.B, G = c.G, R = c.R, A = c.A };
        }
      }
      return surface;
    }

    // Sets a property from Name=Value as the dialog would: SpotColor as RRGGBB, SpotAdjst as x,y,
    // CenterMode by its name.
    private static void Apply(PropertyCollection props, string setting)
    {
      // Only parts[0] and parts[1] are used. A setting without '=' throws here, which Run reports
      // as refused.
      string[] parts = setting.Split('=');
      // The name must match a PropertyNames member exactly, or Enum.Parse throws.
      Property property = props[Enum.Parse(typeof(SpotCenterEffectPlugin.PropertyNames), parts[0])];
      if (property is BooleanProperty)
      {
        property.Value = bool.Parse(parts[1]);
      }
      else if (property is DoubleVectorProperty)
      {
        // Uses the invariant culture, so "0.5,-0.5" parses the same whatever --culture chose.
        double[] v = Array.ConvertAll(parts[1].Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
        property.Value = Pair.Create(v[0], v[1]);
      }
      else if (property is StaticListChoiceProperty)
      {
        // A choice property holds the enum value itself, so a name such as CenterWeight is parsed
        // to CenterMode.
        property.Value = Enum.Parse(typeof(SpotCenterEffectPlugin.CenterMode), parts[1]);
      }
      else
      {
        // The remaining properties take ints: SpotColor in hex (FF0000 gives 16711680), the others
        // in decimal. The setter may refuse a value out of range.
        property.Value = parts[0] == "SpotColor" ? Convert.ToInt32(parts[1], 16) : int.Parse(parts[1]);
      }
    }
  }
}
