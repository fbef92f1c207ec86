// Stand-in for the host's API (namespaces PaintDotNet and PaintDotNet.Rendering): only the members
// that the effect calls, doing the work that the effect relies on.
using System;
using System.Drawing;

namespace PaintDotNet
{
  public interface IPluginSupportInfo
  {
    string Author { get; }
    string Copyright { get; }
    string DisplayName { get; }
    Version Version { get; }
    Uri WebsiteUri { get; }
  }

  /// <summary>
  /// The host reads this attribute off the effect class and creates the info type that it names.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class PluginSupportInfoAttribute : Attribute
  {
    public PluginSupportInfoAttribute(Type type)
    {
      Type = type;
    }

    public Type Type { get; private set; }

    public string DisplayName { get; set; }
  }

  public struct ColorBgra
  {
    public byte B;
    public byte G;
    public byte R;
    public byte A;

    /// <summary>
    /// 0xRRGGBB; the alpha is dropped.
    /// </summary>
    public static int ToOpaqueInt32(ColorBgra color)
    {
      return (color.R << 16) | (color.G << 8) | color.B;
    }

    public static ColorBgra FromOpaqueInt32(int color)
    {
      return new ColorBgra { B = (byte)color, G = (byte)(color >> 8), R = (byte)(color >> 16), A = 255 };
    }
  }

  public struct Pair<T, U>
  {
    public readonly T First;
    public readonly U Second;

    public Pair(T first, U second)
    {
      First = first;
      Second = second;
    }
  }

  public static class Pair
  {
    public static Pair<T, U> Create<T, U>(T first, U second)
    {
      return new Pair<T, U>(first, second);
    }
  }

  public class Surface
  {
    private readonly ColorBgra[] pixels;

    public Surface(int width, int height)
    {
      Width = width;
      Height = height;
      pixels = new ColorBgra[width * height];
    }

    public int Width { get; private set; }

    public int Height { get; private set; }

    public Rectangle Bounds
    {
      get { return new Rectangle(0, 0, Width, Height); }
    }

    public ColorBgra this[int x, int y]
    {
      get { return pixels[y * Width + x]; }
      set { pixels[y * Width + x] = value; }
    }

    /// <summary>
    /// A bitmap of the pixels inside bounds. The host's shares the surface's memory; this one is a copy.
    /// </summary>
    public Bitmap CreateAliasedBitmap(Rectangle bounds)
    {
      Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
      for (int y = 0; y < bounds.Height; y++)
      {
        for (int x = 0; x < bounds.Width; x++)
        {
          ColorBgra c = this[bounds.Left + x, bounds.Top + y];
          bitmap.SetPixel(x, y, Color.FromArgb(c.A, c.R, c.G, c.B));
        }
      }
      return bitmap;
    }
  }

  /// <summary>
  /// The selection: the union of its rectangles.
  /// </summary>
  public class PdnRegion
  {
    private readonly Rectangle[] rectangles;

    public PdnRegion(params Rectangle[] rectangles)
    {
      this.rectangles = Array.FindAll(rectangles, r => r.Width > 0 && r.Height > 0);
    }

    public bool IsVisible(int x, int y)
    {
      return Array.Exists(rectangles, r => r.Contains(x, y));
    }

    public Rectangle GetBoundsInt()
    {
      Rectangle bounds = rectangles.Length == 0 ? Rectangle.Empty : rectangles[0];
      foreach (Rectangle r in rectangles)
      {
        bounds = Rectangle.Union(bounds, r);
      }
      return bounds;
    }
  }

  public class ImageResource
  {
    public Image Image { get; private set; }

    public static ImageResource FromImage(Image image)
    {
      return new ImageResource { Image = image };
    }
  }
}

namespace PaintDotNet.Rendering
{
  public class RenderArgs
  {
    public RenderArgs(Surface surface)
    {
      Surface = surface;
    }

    public Surface Surface { get; private set; }
  }
}
