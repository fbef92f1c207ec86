/*
 * Drives the effect through the same calls a host makes, then checks its plug-in info, menu entry,
 * dialog, property links and rendered pixels. Each effect works on a 20x20 opaque black image with
 * red as its primary colour. Render applies settings to the property collection and renders into a
 * black surface, and Marked lists which pixels turned red. Tests that depend on language run
 * inside InCulture, which swaps both the UI culture and the effect's cached culture name and
 * restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.Rendering;
using Xunit;
using Names = SpotCenterEffect.SpotCenterEffectPlugin.PropertyNames;

namespace SpotCenterEffect.Tests
{
  // One class, so that the tests that change the culture and UICultureEnglishName never run beside
  // another.
  public class SpotCenterTests
  {
    /// <summary>
    /// The default fields with A set to 255 give opaque black, equal to FromOpaqueInt32(0).
    /// </summary>
    private static readonly ColorBgra Black = new ColorBgra { A = 255 };
    /// <summary>
    /// R 255, G 0, B 0, A 255.
    /// </summary>
    private static readonly ColorBgra Red = ColorBgra.FromOpaqueInt32(0xFF0000);

    // UICultureEnglishName is read once, when the type is first touched, so a test sets it as the
    // type would.
    private static void InCulture(string name, Action test)
    {
      // Both values are saved before either changes. The finally block restores them even when an
      // assertion fails, so later tests see the original culture.
      CultureInfo culture = CultureInfo.CurrentUICulture;
      string englishName = SpotCenterEffectPlugin.UICultureEnglishName;
      CultureInfo.CurrentUICulture = new CultureInfo(name);
      SpotCenterEffectPlugin.UICultureEnglishName = CultureInfo.CurrentUICulture.EnglishName;
      try
      {
        test();
      }
      finally
      {
        CultureInfo.CurrentUICulture = culture;
        SpotCenterEffectPlugin.UICultureEnglishName = englishName;
      }
    }

    private static Surface BlackImage()
    {
      // At 20x20, the centre of the whole image is (10,10), which the tests with no selection
      // expect.
      Surface surface = new Surface(20, 20);
      foreach (Point p in Pixels(surface))
      {
        surface[p.X, p.Y] = Black;
      }
      return surface;
    }

    private static IEnumerable<Point> Pixels(Surface surface)
    {
      for (int y = 0; y < surface.Height; y++)
      {
        for (int x = 0; x < surface.Width; x++)
        {
          yield return new Point(x, y);
        }
      }
    }

    /// <summary>
    /// An empty selection means nothing is selected, so the whole image counts.
    /// </summary>
    private static SpotCenterEffectPlugin CreateEffect(params Rectangle[] selection)
    {
      return new SpotCenterEffectPlugin { EnvironmentParameters = new EffectEnvironmentParameters(Red, BlackImage(), selection) };
    }

    // Renders as the host does, into a copy of the source.
    private static Surface Render(Rectangle[] selection, params KeyValuePair<Names, object>[] settings)
    {
      SpotCenterEffectPlugin effect = CreateEffect(selection);
      PropertyCollection props = effect.CreatePropertyCollection();
      foreach (KeyValuePair<Names, object> setting in settings)
      {
        props[setting.Key].Value = setting.Value;
      }
      // A separate black surface plays the copy of the black source, so any pixel the effect does
      // not draw stays black.
      Surface dst = BlackImage();
      effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(effect.EnvironmentParameters.SourceSurface));
      effect.Render(new[] { effect.EnvironmentParameters.GetSelection(dst.Bounds).GetBoundsInt() }, 0, 1);
      return dst;
    }

    private static List<Point> Marked(Rectangle[] selection, params KeyValuePair<Names, object>[] settings)
    {
      Surface dst = Render(selection, settings);
      // Points come out in row-major order (y, then x), the order the expected arrays use. Every
      // changed pixel must be exactly Red, so blended results are checked through Render instead.
      List<Point> marked = new List<Point>(Pixels(dst)).FindAll(p => !dst[p.X, p.Y].Equals(Black));
      Assert.All(marked, p => Assert.Equal(Red, dst[p.X, p.Y]));
      return marked;
    }

    private static KeyValuePair<Names, object> Set(Names name, object value)
    {
      return new KeyValuePair<Names, object>(name, value);
    }

    [Fact]
    public void PluginInfoGivesTheAssemblysCopyrightAndProductAndTheLocalisedKeywords()
    {
      // Runs in French to show that the keywords and description are localised while the display
      // name stays the same.
      InCulture("fr", () =>
      {
        PluginSupportInfoAttribute attribute = (PluginSupportInfoAttribute)Attribute.GetCustomAttribute(typeof(SpotCenterEffectPlugin), typeof(PluginSupportInfoAttribute));
        PluginSupportInfo info = (PluginSupportInfo)Activator.CreateInstance(attribute.Type);
        Assert.Equal("Spot the Center", attribute.DisplayName);
        Assert.Equal("Spot the Center", info.DisplayName);
        Assert.Equal("Copyright © 2018 by MelraRio", info.Copyright);
        Assert.Equal("MelraRio", info.Author);
        Assert.Equal(typeof(SpotCenterEffectPlugin).Assembly.GetName().Version, info.Version);
        Assert.Equal("sélection|centre|spot|point|milieu", info.plugin_browser_Keywords);
        Assert.Equal("Trace un point ou un + au centre de la sélection.", info.plugin_browser_Description);
      });
    }

    [Fact]
    public void MenuEntryHasTheLocalisedNameTheSubmenuAndTheEmbeddedIcon()
    {
      InCulture("ru", () =>
      {
        SpotCenterEffectPlugin effect = new SpotCenterEffectPlugin();
        Assert.Equal("Определить центр", effect.Name);
        Assert.Equal("Selection", effect.SubMenuName);
        // The icon is 16x16, and the submenu name stays in English.
        Assert.Equal(new Size(16, 16), effect.Image.Size);
      });
    }

    [Fact]
    public void SettingsDialogHasTheDefaultsLabelsUnderlayAndWindowTexts()
    {
      InCulture("fr", () =>
      {
        SpotCenterEffectPlugin effect = new SpotCenterEffectPlugin
        {
          EnvironmentParameters = new EffectEnvironmentParameters(new ColorBgra { R = 10, G = 20, B = 30, A = 100 }, BlackImage(), new Rectangle(2, 3, 8, 5))
        };
        PropertyCollection props = effect.CreatePropertyCollection();
        Assert.Equal(0x0A141E, props[Names.SpotColor].Value);
        ControlInfo ui = effect.CreateConfigUI(props);
        Assert.Equal("Taille du marqueur horizontal", ui.FindControlForPropertyName(Names.SpotSizeX).ControlValues[ControlInfoPropertyNames.DisplayName]);
        Assert.Equal("", ui.FindControlForPropertyName(Names.SpotSizes).ControlValues[ControlInfoPropertyNames.DisplayName]);
        Assert.Equal("Lier horizontal-vertical", ui.FindControlForPropertyName(Names.SpotSizes).ControlValues[ControlInfoPropertyNames.Description]);
        Assert.Equal(PropertyControlType.ColorWheel, ui.FindControlForPropertyName(Names.SpotColor).ControlType);
        PropertyControlInfo centerMode = ui.FindControlForPropertyName(Names.CenterMode);
        Assert.Equal(PropertyControlType.RadioButton, centerMode.ControlType);
        Assert.Equal("Image totale", centerMode.ValueDisplayNames[SpotCenterEffectPlugin.CenterMode.CenterCanvas]);
        ImageResource underlay = (ImageResource)ui.FindControlForPropertyName(Names.SpotAdjst).ControlValues[ControlInfoPropertyNames.StaticImageUnderlay];
        // The underlay matches the selection rectangle's 8x5 size.
        Assert.Equal(new Size(8, 5), underlay.Image.Size);

        PropertyCollection window = effect.CreateWindowProperties();
        Assert.Equal("Pointer le centre", window[ControlInfoPropertyNames.WindowTitle].Value);
        Assert.Equal(WindowHelpContentType.PlainText, window[ControlInfoPropertyNames.WindowHelpContentType].Value);
        Assert.Equal("Pointer le centre V" + typeof(SpotCenterEffectPlugin).Assembly.GetName().Version + "\n\nTrace un point ou un + au centre de la sélection.\n\nCopyright © 2018 par MelraRio\nTous droits réservés.",
          window[ControlInfoPropertyNames.WindowHelpContent].Value);
      });
    }

    [Fact]
    public void RenderingDrawsAPlusAtTheSelectionsCentre()
    {
      // Selection bounds (4,4,10,8) put the centre at (4+10/2, 4+8/2) = (9,8), with arms of one
      // pixel on each side.
      Assert.Equal(new[] { new Point(9, 7), new Point(8, 8), new Point(9, 8), new Point(10, 8), new Point(9, 9) },
        Marked(new[] { new Rectangle(4, 4, 10, 8) }));
      // The offset pad spans the selection bounds: half-way right is a quarter of the width.
      Assert.Equal(new[] { new Point(11, 5), new Point(10, 6), new Point(11, 6), new Point(12, 6), new Point(11, 7) },
        Marked(new[] { new Rectangle(4, 4, 10, 8) }, Set(Names.SpotAdjst, Pair.Create(0.5, -0.5))));
    }

    [Fact]
    public void CanvasCentreOutsideTheSelectionIsPulledToItsNearestEdgeAndClipped()
    {
      // The canvas centre (10,10) lies outside (0,0,5,5), so it moves to the corner pixel (4,4).
      // The arm pixels (5,4) and (4,5) fall outside the region of interest and are not drawn.
      Assert.Equal(new[] { new Point(4, 3), new Point(3, 4), new Point(4, 4) },
        Marked(new[] { new Rectangle(0, 0, 5, 5) }, Set(Names.CenterMode, SpotCenterEffectPlugin.CenterMode.CenterCanvas)));
    }

    [Fact]
    public void WeightedCentreOfAnLShapedSelectionLiesInTheThickCorner()
    {
      // 20 pixels in rows 0-1 and 16 in columns 0-1 below them: half the weight is reached at row 1
      // and column 1, where the bounds' centre (5, 5) is not selected at all.
      Assert.Equal(new[] { new Point(1, 0), new Point(0, 1), new Point(1, 1), new Point(2, 1), new Point(1, 2) },
        Marked(new[] { new Rectangle(0, 0, 10, 2), new Rectangle(0, 2, 2, 8) }, Set(Names.CenterMode, SpotCenterEffectPlugin.CenterMode.CenterWeight)));
    }

    [Fact]
    public void StepsLeaveGapsInTheArms()
    {
      // Linking is on by default, so SpotSizeX 4 also makes SpotSizeY 4. The arms run from 10-4 to
      // 10+4 and, with a step of 2, mark 6, 8, 10, 12 and 14. That is five on the row plus five on
      // the column, less the shared centre: 9.
      List<Point> marked = Marked(new Rectangle[0], Set(Names.SpotSizeX, 4), Set(Names.SpotSteps, 2));
      Assert.Equal(new[] { 6, 8, 10, 12, 14 }, marked.FindAll(p => p.Y == 10).ConvertAll(p => p.X));
      Assert.Equal(new[] { 6, 8, 10, 12, 14 }, marked.FindAll(p => p.X == 10).ConvertAll(p => p.Y));
      Assert.Equal(9, marked.Count);
    }

    [Fact]
    public void PartialAlphaBlendsTheMarkerOverTheImage()
    {
      // Red at alpha 128 over opaque black gives R = 255 × 128 / 255 = 128, and the result stays
      // opaque.
      Assert.Equal(new ColorBgra { R = 128, A = 255 }, Render(new Rectangle[0], Set(Names.SpotAlpha, 128))[10, 10]);
    }

    [Fact]
    public void SizesMoveTogetherOnlyWhileLinked()
    {
      PropertyCollection props = CreateEffect().CreatePropertyCollection();
      // The link rule copies 5 to SpotSizeY. Once SpotSizes is false, changing Y no longer touches
      // X.
      props[Names.SpotSizeX].Value = 5;
      Assert.Equal(5, props[Names.SpotSizeY].Value);
      props[Names.SpotSizes].Value = false;
      props[Names.SpotSizeY].Value = 7;
      Assert.Equal(5, props[Names.SpotSizeX].Value);
    }

    [Fact]
    public void ZeroStepsAreRefused()
    {
      PropertyCollection props = CreateEffect().CreatePropertyCollection();
      // The smallest allowed step count is 1. The refused set leaves the previous value, 1, in
      // place.
      Assert.Throws<ArgumentOutOfRangeException>(() => props[Names.SpotSteps].Value = 0);
      Assert.Equal(1, props[Names.SpotSteps].Value);
    }
  }
}
