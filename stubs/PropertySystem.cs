// Stand-in for the host's API (namespace PaintDotNet.PropertySystem): only the members that the
// effect calls, doing the work that the effect relies on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PaintDotNet.PropertySystem
{
  /// <summary>
  /// A named value. A value that the property doesn't accept is refused with
  /// ArgumentOutOfRangeException and the old value stays.
  /// </summary>
  public class Property
  {
    private readonly Predicate<object> accepts;
    private object value;

    public Property(object name, object defaultValue, Predicate<object> accepts = null)
    {
      Name = name;
      value = defaultValue;
      this.accepts = accepts;
    }

    public event EventHandler ValueChanged;

    public object Name { get; private set; }

    public object Value
    {
      get { return value; }
      set
      {
        if (accepts != null && !accepts(value))
        {
          throw new ArgumentOutOfRangeException(Name.ToString(), value, "The value is out of the property's range.");
        }
        this.value = value;
        ValueChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  public class Property<T> : Property
  {
    public Property(object name, T defaultValue, Predicate<T> accepts)
      : base(name, defaultValue, value => accepts((T)value))
    {
    }

    public new T Value
    {
      get { return (T)base.Value; }
      set { base.Value = value; }
    }
  }

  public class Int32Property : Property<int>
  {
    public Int32Property(object name, int defaultValue, int minValue, int maxValue)
      : base(name, defaultValue, value => value >= minValue && value <= maxValue)
    {
    }
  }

  public class BooleanProperty : Property<bool>
  {
    public BooleanProperty(object name, bool defaultValue)
      : base(name, defaultValue, value => true)
    {
    }
  }

  public class DoubleVectorProperty : Property<Pair<double, double>>
  {
    public DoubleVectorProperty(object name, Pair<double, double> defaultValue, Pair<double, double> minValue, Pair<double, double> maxValue)
      : base(name, defaultValue, value => value.First >= minValue.First && value.First <= maxValue.First
        && value.Second >= minValue.Second && value.Second <= maxValue.Second)
    {
    }
  }

  /// <summary>
  /// One of a fixed list of values; Value is the chosen value itself.
  /// </summary>
  public class StaticListChoiceProperty : Property
  {
    private StaticListChoiceProperty(object name, object[] valueChoices, object defaultValue)
      : base(name, defaultValue, value => Array.IndexOf(valueChoices, value) >= 0)
    {
      ValueChoices = valueChoices;
    }

    public object[] ValueChoices { get; private set; }

    public static StaticListChoiceProperty CreateForEnum<TEnum>(object name, TEnum defaultValue, bool sortByName)
    {
      object[] choices = Enum.GetValues(typeof(TEnum)).Cast<object>().ToArray();
      if (sortByName)
      {
        Array.Sort(choices, (a, b) => string.CompareOrdinal(a.ToString(), b.ToString()));
      }
      return new StaticListChoiceProperty(name, choices, defaultValue);
    }
  }

  public class PropertyCollection : IEnumerable<Property>
  {
    private readonly List<Property> properties;

    public PropertyCollection(IEnumerable<Property> properties, IEnumerable<PropertyCollectionRule> rules)
    {
      this.properties = properties.ToList();
      foreach (PropertyCollectionRule rule in rules)
      {
        rule.Bind(this);
      }
    }

    public Property this[object propertyName]
    {
      get { return properties.Find(p => p.Name.Equals(propertyName)); }
    }

    public IEnumerator<Property> GetEnumerator()
    {
      return properties.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  public abstract class PropertyCollectionRule
  {
    internal abstract void Bind(PropertyCollection props);
  }

  /// <summary>
  /// While the boolean property is true (false when inverse), setting one linked value sets the others.
  /// </summary>
  public class LinkValuesBasedOnBooleanRule<TValue, TProperty> : PropertyCollectionRule
    where TProperty : Property<TValue>
  {
    private readonly object[] linkedNames;
    private readonly object booleanName;
    private readonly bool inverse;

    public LinkValuesBasedOnBooleanRule(object[] linkedNames, object booleanName, bool inverse)
    {
      this.linkedNames = linkedNames;
      this.booleanName = booleanName;
      this.inverse = inverse;
    }

    internal override void Bind(PropertyCollection props)
    {
      foreach (object name in linkedNames)
      {
        TProperty source = (TProperty)props[name];
        source.ValueChanged += (sender, e) =>
        {
          if ((bool)props[booleanName].Value == inverse)
          {
            return;
          }
          foreach (object other in linkedNames)
          {
            TProperty target = (TProperty)props[other];
            if (!Equals(target.Value, source.Value))
            {
              target.Value = source.Value;
            }
          }
        };
      }
    }
  }
}
