/*
 * Paint.NET effect that draws a plus sign or a single dot at a chosen centre of the selection,
 * blending it over the source pixels. PluginSupportInfo supplies plugin metadata and localized
 * plugin-browser text, while SpotCenterEffectPlugin declares the properties and the localized
 * dialog. OnSetRenderInfo copies the token's values into instance fields and then calls PreRender,
 * which picks the centre and writes each pixel of the selection bounds into the destination. The
 * centre is the middle of the selection bounds, the middle of the canvas, or the weighted median
 * that CalculWeight leaves in thread-static fields. OnRender calls Render once per rectangle, but
 * Render has an empty body, so PreRender produces all output.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.Rendering;
using System.Globalization;

namespace SpotCenterEffect
{
  public class PluginSupportInfo : IPluginSupportInfo
  {
    public string Author 
    { 
      get { return "MelraRio"; } 
    }

    public string Copyright
    {
      get { return ((AssemblyCopyrightAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright; }
    }

    public string DisplayName 
    {
      get { return ((AssemblyProductAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product; }
    }

    public Version Version
    {
      get { return GetType().Assembly.GetName().Version; }
    }

    public Uri WebsiteUri 
    {
      get { return new Uri("http://forums.getpaint.net/index.php?showtopic=112558"); }
    }

    public string plugin_browser_Keywords
    {
      get
      {
        // Matches only the exact culture names "fr" and "ru", so a specific culture such as
        // "fr-FR" falls through to the English text.
        switch (CultureInfo.CurrentUICulture.Name)
        {
          case "fr": return "sélection|centre|spot|point|milieu";
          case "ru": return "выбор|центр|указатель|точка|середина";
          default: return "selection|center|spot|point|middle";
        }
      }
    }

    public string plugin_browser_Description
    {
      get
      {
        switch (CultureInfo.CurrentUICulture.Name)
        {
          case "fr": return "Trace un point ou un + au centre de la sélection.";
          case "ru": return "Нарисуйте + или точку в центре выбора.";
          default: return "Draw a + or a dot at the Center of the selection.";
        }
      }
    }
  }

  [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Spot the Center")]

  public class SpotCenterEffectPlugin : PropertyBasedEffect
  {
    public static string UICultureEnglishName = CultureInfo.CurrentUICulture.EnglishName;

    public static string StaticName
    {
      get
      {
        if (UICultureEnglishName == "French") return "Pointer le centre";
        else if (UICultureEnglishName == "Russian") return "Определить центр";
        else return "Spot the Center";
      }
    }

    public static Image StaticIcon
    {
      // Loads the embedded resource "SpotCenter.png" scoped to this type's namespace, creating a
      // new Bitmap on each read.
      get { return new Bitmap(typeof(SpotCenterEffectPlugin), "SpotCenter.png"); }
    }

    public static string StaticDescription
    {
      get
      {
        switch (CultureInfo.CurrentUICulture.Name)
        {
          case "fr": return "Trace un point ou un + au centre de la sélection.";
          case "ru": return "Нарисуйте + или точку в центре выбора.";
          default: return "Draw a + or a dot at the Center of the selection.";
        }
      }
    }

    public static string StaticCopyright
    {
      get
      {
        if (UICultureEnglishName == "French") return "Copyright © 2018 par MelraRio\nTous droits réservés.";
        else if (UICultureEnglishName == "Russian") return "Copyright ©MelraRio, 2018\nВсе права защищены.";
        else return "Copyright © 2018 by MelraRio\nAll rights reserved.";
      }
    }

    public static string SubmenuName
    {
      get { return "Selection"; }
    }

    /// <summary>
    /// Configurable makes Paint.NET show the dialog built by OnCreateConfigUI before rendering.
    /// </summary>
    public SpotCenterEffectPlugin()
      : base(StaticName, StaticIcon, SubmenuName, EffectFlags.Configurable)
    {
    }

    /// <summary>
    /// Keys shared by the property collection, the dialog setup and OnSetRenderInfo; SpotSizes is
    /// the checkbox that links the two marker sizes.
    /// </summary>
    public enum PropertyNames
    {
      SpotSizeX,
      SpotSizeY,
      SpotSizes,
      SpotSteps,
      SpotColor,
      SpotAlpha,
      SpotAdjst,
      CenterMode
    }

    /// <summary>
    /// PreRender casts the chosen value to int and switches on 0, 1 and 2, so the member order here
    /// decides which centre each choice selects.
    /// </summary>
    public enum CenterMode
    {
      CenterSelec,
      CenterCanvas,
      CenterWeight
    }

    #region Render needs

    /// <summary>
    /// Thread-static results of CalculWeight: wx and wy are the last column and row before the
    /// half-weight point, and wt is the count of selected pixels. CalculWeight assigns all three
    /// before PreRender reads them on the same thread, so their starting values do not matter.
    /// </summary>
    [ThreadStatic]
    private static int wx = -1;
    [ThreadStatic]
    private static int wy = -1;
    [ThreadStatic]
    private static int wt = -1;

    /// <summary>
    /// Copied from the config token in OnSetRenderInfo and read only by PreRender on that same
    /// call.
    /// </summary>
    private int SpotSizeX;
    private int SpotSizeY;
    private int SpotSteps;
    private ColorBgra SpotColor;
    private int SpotAlpha;
    private Pair<double, double> SpotAdjst;
    private int Centermode;

    #endregion

    protected override PropertyCollection OnCreatePropertyCollection()
    {
      List<Property> props = new List<Property>();

      ColorBgra PrimaryColor = EnvironmentParameters.PrimaryColor;
      // Forced opaque so the colour wheel starts from the primary colour without its transparency;
      // transparency is set separately through SpotAlpha.
      PrimaryColor.A = 255;

      // A size of 0 leaves only the centre pixel on that axis, so both sizes at 0 draw a single
      // dot.
      props.Add(new Int32Property(PropertyNames.SpotSizeX, 1, 0, 1000));
      props.Add(new Int32Property(PropertyNames.SpotSizeY, 1, 0, 1000));
      props.Add(new BooleanProperty(PropertyNames.SpotSizes, true));
      // The lower bound of 1 keeps the modulo in PreRender from dividing by zero.
      props.Add(new Int32Property(PropertyNames.SpotSteps, 1, 1, 10));
      // Stored as a packed RGB integer from 0 to 0xffffff, and OnSetRenderInfo turns it back into
      // a fully opaque colour.
      props.Add(new Int32Property(PropertyNames.SpotColor, ColorBgra.ToOpaqueInt32(PrimaryColor), 0, 0xffffff));
      props.Add(new Int32Property(PropertyNames.SpotAlpha, 255, 0, 255));
      // Each component runs from -1 to 1 and is scaled by PreRender to half the selection's width
      // or height.
      props.Add(new DoubleVectorProperty(PropertyNames.SpotAdjst, Pair.Create(0.0, 0.0), Pair.Create(-1.0, -1.0), Pair.Create(1.0, 1.0)));
      props.Add(StaticListChoiceProperty.CreateForEnum(PropertyNames.CenterMode, CenterMode.CenterSelec, false));

      List<PropertyCollectionRule> propRules = new List<PropertyCollectionRule>();
      // While SpotSizes is true (its default), changing either marker size sets the other to the
      // same value.
      propRules.Add(new LinkValuesBasedOnBooleanRule<int, Int32Property>(new object[] {
              PropertyNames.SpotSizeX,  
              PropertyNames.SpotSizeY}, 
            PropertyNames.SpotSizes, 
            false));

      return new PropertyCollection(props, propRules);
    }

    protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
    {
      ControlInfo configUI = CreateDefaultConfigUI(props);

      // Blank name so the linked-sizes checkbox shows only its description text, which is set
      // further down.
      configUI.SetPropertyControlValue(PropertyNames.SpotSizes, ControlInfoPropertyNames.DisplayName, string.Empty);
      configUI.SetPropertyControlType(PropertyNames.SpotColor, PropertyControlType.ColorWheel);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.SliderSmallChangeX, 0.2);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.SliderLargeChangeX, 0.5);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.UpDownIncrementX, 0.2);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.SliderSmallChangeY, 0.2);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.SliderLargeChangeY, 0.5);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.UpDownIncrementY, 0.2);
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.DecimalPlaces, 1);
      // The pad's underlay is the image inside the selection bounds, so a point on the pad lines
      // up with the same point of the selection, matching how PreRender scales the adjustment.
      var rect = this.EnvironmentParameters.GetSelection(this.EnvironmentParameters.SourceSurface.Bounds).GetBoundsInt();
      ImageResource myImageResource = ImageResource.FromImage(this.EnvironmentParameters.SourceSurface.CreateAliasedBitmap(rect));
      configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.StaticImageUnderlay, myImageResource);
      configUI.SetPropertyControlType(PropertyNames.CenterMode, PropertyControlType.RadioButton);
      // Looked up before the language branches so each branch can rename the three radio choices.
      PropertyControlInfo centerModeControl = configUI.FindControlForPropertyName(PropertyNames.CenterMode);

      if (UICultureEnglishName == "French")
      {
        configUI.SetPropertyControlValue(PropertyNames.SpotSizeX, ControlInfoPropertyNames.DisplayName, "Taille du marqueur horizontal");
        configUI.SetPropertyControlValue(PropertyNames.SpotSizeY, ControlInfoPropertyNames.DisplayName, "Taille du marqueur vertical");
        configUI.SetPropertyControlValue(PropertyNames.SpotSizes, ControlInfoPropertyNames.Description, "Lier horizontal-vertical");
        configUI.SetPropertyControlValue(PropertyNames.SpotSteps, ControlInfoPropertyNames.DisplayName, "Espaces");
        configUI.SetPropertyControlValue(PropertyNames.SpotColor, ControlInfoPropertyNames.DisplayName, "Couleur du marqueur");
        configUI.SetPropertyControlValue(PropertyNames.SpotAlpha, ControlInfoPropertyNames.DisplayName, "Transparence");
        configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.DisplayName, "Adjustement");
        configUI.SetPropertyControlValue(PropertyNames.CenterMode, ControlInfoPropertyNames.DisplayName, "Centre à marquer");
        centerModeControl.SetValueDisplayName(CenterMode.CenterSelec, "Sélection");
        centerModeControl.SetValueDisplayName(CenterMode.CenterCanvas, "Image totale");
        centerModeControl.SetValueDisplayName(CenterMode.CenterWeight, "Poids de la sélection");
      }
      else if (UICultureEnglishName == "Russian")
      {
        configUI.SetPropertyControlValue(PropertyNames.SpotSizeX, ControlInfoPropertyNames.DisplayName, "Размер маркера по горизонтали");
        configUI.SetPropertyControlValue(PropertyNames.SpotSizeY, ControlInfoPropertyNames.DisplayName, "Размер маркера по вертикали");
        configUI.SetPropertyControlValue(PropertyNames.SpotSizes, ControlInfoPropertyNames.Description, "Синхронизировать размеры");
        configUI.SetPropertyControlValue(PropertyNames.SpotSteps, ControlInfoPropertyNames.DisplayName, "Интервал");
        configUI.SetPropertyControlValue(PropertyNames.SpotColor, ControlInfoPropertyNames.DisplayName, "Цвет маркера");
        configUI.SetPropertyControlValue(PropertyNames.SpotAlpha, ControlInfoPropertyNames.DisplayName, "Прозрачность");
        configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.DisplayName, "Коррекция");
        configUI.SetPropertyControlValue(PropertyNames.CenterMode, ControlInfoPropertyNames.DisplayName, "Точка центра");
        centerModeControl.SetValueDisplayName(CenterMode.CenterSelec, "Выделения");
        centerModeControl.SetValueDisplayName(CenterMode.CenterCanvas, "Изображения");
        centerModeControl.SetValueDisplayName(CenterMode.CenterWeight, "Средневзвешенная");
      }
      else
      {
        configUI.SetPropertyControlValue(PropertyNames.SpotSizeX, ControlInfoPropertyNames.DisplayName, "Size of marker horizontal");
        configUI.SetPropertyControlValue(PropertyNames.SpotSizeY, ControlInfoPropertyNames.DisplayName, "Size of marker vertical");
        configUI.SetPropertyControlValue(PropertyNames.SpotSizes, ControlInfoPropertyNames.Description, "Link horizontal-vertical");
        configUI.SetPropertyControlValue(PropertyNames.SpotSteps, ControlInfoPropertyNames.DisplayName, "Steps");
        configUI.SetPropertyControlValue(PropertyNames.SpotColor, ControlInfoPropertyNames.DisplayName, "Color of the spot");
        configUI.SetPropertyControlValue(PropertyNames.SpotAlpha, ControlInfoPropertyNames.DisplayName, "Transparency");
        configUI.SetPropertyControlValue(PropertyNames.SpotAdjst, ControlInfoPropertyNames.DisplayName, "Adjustment");
        configUI.SetPropertyControlValue(PropertyNames.CenterMode, ControlInfoPropertyNames.DisplayName, "Spot Center");
        centerModeControl.SetValueDisplayName(CenterMode.CenterSelec, "Selection");
        centerModeControl.SetValueDisplayName(CenterMode.CenterCanvas, "Canvas");
        centerModeControl.SetValueDisplayName(CenterMode.CenterWeight, "Weight");
      }
      return configUI;
    }

    protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
    {
      props[ControlInfoPropertyNames.WindowHelpContentType].Value = WindowHelpContentType.PlainText;
      Version AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
      string ToolVersion = " V" + AssemblyVersion.Major + "." + AssemblyVersion.Minor + "." + AssemblyVersion.Build + "." + AssemblyVersion.Revision + "\n\n" + StaticDescription + "\n";
      props[ControlInfoPropertyNames.WindowTitle].Value = StaticName;
      props[ControlInfoPropertyNames.WindowHelpContent].Value = StaticName + ToolVersion + "\n" + StaticCopyright;
      base.OnCustomizeConfigUIWindowProperties(props);
    }

    /// <summary>
    /// Loads every setting into fields and draws the whole result through PreRender before handing
    /// the token to the base class. The colour comes back opaque, so transparency is applied only
    /// through SpotAlpha when pixels are mixed.
    /// </summary>
    protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
    {
      // Initialize the variables
      SpotSizeX = newToken.GetProperty<Int32Property>(PropertyNames.SpotSizeX).Value;
      SpotSizeY = newToken.GetProperty<Int32Property>(PropertyNames.SpotSizeY).Value;
      SpotSteps = newToken.GetProperty<Int32Property>(PropertyNames.SpotSteps).Value;             
      SpotColor = ColorBgra.FromOpaqueInt32(newToken.GetProperty<Int32Property>(PropertyNames.SpotColor).Value);
      SpotAlpha = newToken.GetProperty<Int32Property>(PropertyNames.SpotAlpha).Value;
      SpotAdjst = newToken.GetProperty<DoubleVectorProperty>(PropertyNames.SpotAdjst).Value;
      Centermode = (int)newToken.GetProperty<StaticListChoiceProperty>(PropertyNames.CenterMode).Value;

      PreRender(dstArgs.Surface, srcArgs.Surface);
      base.OnSetRenderInfo(newToken, dstArgs, srcArgs);
    }

    // Render with roi
    protected override void OnRender(Rectangle[] rois, int startIndex, int length)
    {
      // Nothing to do when the host passes no rectangles; each rectangle from startIndex on is
      // passed to Render, which has no statements.
      if (length == 0)
        return;
      for (int i = startIndex; i < startIndex + length; ++i)
      {
        Render(this.DstArgs.Surface, this.SrcArgs.Surface, rois[i]);
      }
    }

    // Calcul le poids de la sélection
    private static void CalculWeight(PdnRegion src, Rectangle selection)
    {
      // Scans the selection bounds with the region's IsVisible test: first counting selected
      // pixels into wt, then finding the row and the column where the running count reaches half
      // of wt.
      int c = 0;
      // Applique les variables
      wt = 0;
      // Starting one before the bounds makes wx + 1 and wy + 1 land on Left and Top when the first
      // row or column already holds half the weight.
      wx = selection.Left - 1;
      wy = selection.Top - 1;
      for (int y = selection.Top; y < selection.Bottom; y++)
      {
        for (int x = selection.Left; x < selection.Right; x++)
        {
          if (src.IsVisible(x, y))
          {
            wt++;
          }
        }
      }

      c = 0;
      // The count carries over from row to row, so wy ends on the last row whose running total is
      // still under wt / 2. Example: four rows with 2 selected pixels each give wt 8; after row 0
      // the total is 2, so wy is row 0; row 1 brings it to 4 and stops the scan, giving CenterY at
      // row 1.
      for (int y = selection.Top; y < selection.Bottom; y++)
      {
        for (int x = selection.Left; x < selection.Right; x++)
        {
          if (src.IsVisible(x, y))
          {
            c++;
          }
        }
        // Integer halving: wt 5 gives 2. With no selected pixels wt / 2 is 0, the first row passes
        // at once, and the centre stays at Top.
        if (c >= wt / 2)
        {
          break;
        }
        wy = y;
      }

      // Same running-total search over columns, producing wx for the horizontal centre.
      c = 0;
      for (int x = selection.Left; x < selection.Right; x++)
      {
        for (int y = selection.Top; y < selection.Bottom; y++)
        {
          if (src.IsVisible(x, y))
          {
            c++;
          }
        }
        if (c >= wt / 2)
        {
          break;
        }
        wx = x;
      }
    }

    //Calcul de la position centrale
    private void PreRender(Surface dst, Surface src)
    {
      // The region gives the exact shape used for IsVisible tests, while rect is its bounding box
      // and sets the area that is scanned and written.
      PdnRegion sel = this.EnvironmentParameters.GetSelection(src.Bounds);
      Rectangle rect = this.EnvironmentParameters.GetSelection(src.Bounds).GetBoundsInt();
      // Middle of the bounds, rounded down: Left 10 and Right 21 give width 11, so 5 + 10 = 15.
      int CenterX = (rect.Right - rect.Left) / 2 + rect.Left;
      int CenterY = (rect.Bottom - rect.Top) / 2 + rect.Top;

      switch (Centermode)
      {
        // Any value other than 1 or 2 keeps the centre of the selection bounds.
        default:
        case 0:
          break;
        case 1:
          // Canvas centre; it may lie outside the selection, in which case the clamp below moves
          // it to the nearest edge of the bounds.
          CenterX = src.Width / 2;
          CenterY = src.Height / 2;
          break;
        case 2:
          CalculWeight(sel, rect);
          CenterX = wx + 1;
          CenterY = wy + 1;
          break;
      }

      // The pad spans the selection bounds under it, so -1..1 moves the centre by up to half their
      // width and height, truncated toward zero.
      CenterX += (int)(SpotAdjst.First * rect.Width / 2);
      CenterY += (int)(SpotAdjst.Second * rect.Height / 2);

      // Clamps the adjusted centre to the last pixel inside the bounds on each side, so the cross
      // always crosses the scanned area.
      if (CenterX < rect.Left) CenterX = rect.Left;
      if (CenterX > rect.Right - 1) CenterX = rect.Right - 1;
      if (CenterY < rect.Top) CenterY = rect.Top;
      if (CenterY > rect.Bottom - 1) CenterY = rect.Bottom - 1;

      bool Sy = false, Cy = false;
      // Turns the 0–255 alpha setting into a 0–1 weight for EffectMix.
      double intensity = SpotAlpha / 255.0;
      for (int y = rect.Top; y < rect.Bottom; y++)
      {
        if (IsCancelRequested) return;
        // Sy marks pixels on the vertical arm: no farther than SpotSizeY from the centre row and
        // at a distance that is a multiple of SpotSteps, so steps above 1 leave gaps.
        Sy = Math.Abs(y - CenterY) <= SpotSizeY; Sy &= Math.Abs(y - CenterY) % SpotSteps == 0;
        Cy = y == CenterY;
        for (int x = rect.Left; x < rect.Right; x++)
        {
          // Horizontal arm test, for example centre x 15 with size 3 and steps 2 marks columns 13,
          // 15 and 17.
          bool Sx = Math.Abs(x - CenterX) <= SpotSizeX && Math.Abs(x - CenterX) % SpotSteps == 0;
          bool Cx = x == CenterX;
          ColorBgra srcpix = src[x, y];
          // Horizontal arm pixels lie on the centre row and vertical arm pixels on the centre
          // column, which forms the plus. Pixels of the bounds outside the selection shape are
          // copied unchanged.
          if (((Sx && Cy) || (Sy && Cx)) && sel.IsVisible(x, y))
          {
            // Full alpha replaces the pixel; anything lower blends the spot colour over it.
            if (SpotAlpha == 255) srcpix = SpotColor;
            else srcpix = EffectMix(SpotColor, srcpix, intensity);
          }
          dst[x, y] = srcpix;
        }
      }
    }

    /// <summary>
    /// Linear mix per channel, truncated by the byte cast: intensity 0.5 with spot red 200 and
    /// source red 100 gives 150. The first argument holds the spot colour; ColorBgra is a struct,
    /// so changing it here leaves the SpotColor field unchanged. Because the spot colour is opaque,
    /// the result's alpha is 255 × intensity plus the source alpha times (1 − intensity).
    /// </summary>
    private ColorBgra EffectMix(ColorBgra dstpix, ColorBgra srcpix, double intensity)
    {
      dstpix.R = (byte)(dstpix.R * intensity + (1 - intensity) * srcpix.R);
      dstpix.G = (byte)(dstpix.G * intensity + (1 - intensity) * srcpix.G);
      dstpix.B = (byte)(dstpix.B * intensity + (1 - intensity) * srcpix.B);
      dstpix.A = (byte)(dstpix.A * intensity + (1 - intensity) * srcpix.A);
      return dstpix;
    }

    /// <summary>
    /// Called by OnRender for each rectangle of interest; its body is empty, so the destination
    /// holds only what PreRender wrote.
    /// </summary>
    private void Render(Surface dst, Surface src, Rectangle rect)
    {
    }
  }
}
