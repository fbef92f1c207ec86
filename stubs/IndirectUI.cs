// Stand-in for the host's API (namespace PaintDotNet.IndirectUI): only the members that the effect
// calls, doing the work that the effect relies on.
using System.Collections.Generic;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.IndirectUI
{
  public enum ControlInfoPropertyNames
  {
    DisplayName,
    Description,
    SliderSmallChangeX,
    SliderLargeChangeX,
    UpDownIncrementX,
    SliderSmallChangeY,
    SliderLargeChangeY,
    UpDownIncrementY,
    DecimalPlaces,
    StaticImageUnderlay,
    WindowTitle,
    WindowHelpContentType,
    WindowHelpContent
  }

  public enum PropertyControlType
  {
    Slider,
    CheckBox,
    PanAndSlider,
    DropDown,
    ColorWheel,
    RadioButton
  }

  public enum WindowHelpContentType
  {
    PlainText
  }

  /// <summary>
  /// The control that the dialog shows for one property: its type, its values keyed by
  /// ControlInfoPropertyNames, and the names shown for a choice's values.
  /// </summary>
  public class PropertyControlInfo
  {
    public PropertyControlInfo(PropertyControlType controlType, string displayName)
    {
      ControlType = controlType;
      ControlValues = new Dictionary<object, object> { { ControlInfoPropertyNames.DisplayName, displayName } };
      ValueDisplayNames = new Dictionary<object, string>();
    }

    public PropertyControlType ControlType { get; set; }

    public Dictionary<object, object> ControlValues { get; private set; }

    public Dictionary<object, string> ValueDisplayNames { get; private set; }

    public void SetValueDisplayName(object value, string displayName)
    {
      ValueDisplayNames[value] = displayName;
    }
  }

  /// <summary>
  /// The dialog's layout: one control a property, of its kind's default type, labelled with the
  /// property's name.
  /// </summary>
  public class ControlInfo
  {
    private readonly Dictionary<object, PropertyControlInfo> controls = new Dictionary<object, PropertyControlInfo>();

    public ControlInfo(PropertyCollection props)
    {
      foreach (Property property in props)
      {
        PropertyControlType type = property is BooleanProperty ? PropertyControlType.CheckBox
          : property is DoubleVectorProperty ? PropertyControlType.PanAndSlider
          : property is StaticListChoiceProperty ? PropertyControlType.DropDown
          : PropertyControlType.Slider;
        controls[property.Name] = new PropertyControlInfo(type, property.Name.ToString());
      }
    }

    public PropertyControlInfo FindControlForPropertyName(object propertyName)
    {
      return controls[propertyName];
    }

    public void SetPropertyControlValue(object propertyName, object controlValueName, object value)
    {
      FindControlForPropertyName(propertyName).ControlValues[controlValueName] = value;
    }

    public void SetPropertyControlType(object propertyName, PropertyControlType type)
    {
      FindControlForPropertyName(propertyName).ControlType = type;
    }
  }
}
