// Stand-in for the host's API (namespace PaintDotNet.Effects): only the members that the effect
// calls, doing the work that the effect relies on. The host calls the public members.
using System;
using System.Drawing;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.Rendering;

namespace PaintDotNet.Effects
{
  public enum EffectFlags
  {
    Configurable
  }

  /// <summary>
  /// What the host hands the effect: its primary colour, the image, and the selection's rectangles
  /// (none when nothing is selected).
  /// </summary>
  public class EffectEnvironmentParameters
  {
    private readonly Rectangle[] selection;

    public EffectEnvironmentParameters(ColorBgra primaryColor, Surface sourceSurface, params Rectangle[] selection)
    {
      PrimaryColor = primaryColor;
      SourceSurface = sourceSurface;
      this.selection = selection;
    }

    public ColorBgra PrimaryColor { get; private set; }

    public Surface SourceSurface { get; private set; }

    /// <summary>
    /// The selection clipped to boundingRect, or the whole of boundingRect when nothing is selected.
    /// </summary>
    public PdnRegion GetSelection(Rectangle boundingRect)
    {
      if (selection.Length == 0)
      {
        return new PdnRegion(boundingRect);
      }
      return new PdnRegion(Array.ConvertAll(selection, r => Rectangle.Intersect(r, boundingRect)));
    }
  }

  public class PropertyBasedEffectConfigToken
  {
    private readonly PropertyCollection properties;

    public PropertyBasedEffectConfigToken(PropertyCollection properties)
    {
      this.properties = properties;
    }

    public T GetProperty<T>(object propertyName) where T : Property
    {
      return (T)properties[propertyName];
    }
  }

  public abstract class PropertyBasedEffect
  {
    protected PropertyBasedEffect(string name, Image image, string subMenuName, EffectFlags flags)
    {
      Name = name;
      Image = image;
      SubMenuName = subMenuName;
      Flags = flags;
    }

    public string Name { get; private set; }

    public Image Image { get; private set; }

    public string SubMenuName { get; private set; }

    public EffectFlags Flags { get; private set; }

    public EffectEnvironmentParameters EnvironmentParameters { get; set; }

    public bool IsCancelRequested { get; set; }

    protected RenderArgs DstArgs { get; private set; }

    protected RenderArgs SrcArgs { get; private set; }

    public PropertyCollection CreatePropertyCollection()
    {
      return OnCreatePropertyCollection();
    }

    public ControlInfo CreateConfigUI(PropertyCollection props)
    {
      return OnCreateConfigUI(props);
    }

    /// <summary>
    /// The dialog window's properties: its title is the effect's name until the effect sets it.
    /// </summary>
    public PropertyCollection CreateWindowProperties()
    {
      PropertyCollection props = new PropertyCollection(new[]
      {
        new Property(ControlInfoPropertyNames.WindowTitle, Name),
        new Property(ControlInfoPropertyNames.WindowHelpContentType, null),
        new Property(ControlInfoPropertyNames.WindowHelpContent, null)
      }, new PropertyCollectionRule[0]);
      OnCustomizeConfigUIWindowProperties(props);
      return props;
    }

    public void SetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
    {
      DstArgs = dstArgs;
      SrcArgs = srcArgs;
      OnSetRenderInfo(newToken, dstArgs, srcArgs);
    }

    public void Render(Rectangle[] rois, int startIndex, int length)
    {
      OnRender(rois, startIndex, length);
    }

    protected static ControlInfo CreateDefaultConfigUI(PropertyCollection props)
    {
      return new ControlInfo(props);
    }

    protected abstract PropertyCollection OnCreatePropertyCollection();

    protected abstract ControlInfo OnCreateConfigUI(PropertyCollection props);

    protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
    {
    }

    protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
    {
    }

    protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);
  }
}
