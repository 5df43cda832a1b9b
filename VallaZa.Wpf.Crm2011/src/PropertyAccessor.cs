/*
 * Wraps one attribute of the entity held by an EntityAccessor as a bindable value with change
 * notification. The constructor copies the attribute's stored value, or null when the key is
 * absent, into a private copy. The Value setter updates only that copy and raises "Value" on a
 * real change. IsDirty compares the copy against the entity's stored value. ToString renders
 * common SDK value types as display text.
 */
using System;
using System.ComponentModel;
using VallaZa.Wpf.Common;

namespace VallaZa.Wpf.Crm2011
{
  public class PropertyAccessor : INotifyPropertyChanged
  {

    #region NotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    public void RaisePropertyChanged(string name)
    {
      // The trace needs EntityAccessor and its Entity to be non-null.
      Tracer.Write("PropertyAccessor " + string.Format("{0}.{1}", this.EntityAccessor.Entity.LogicalName, this.Key) + " RaisePropertyChanged", name);
      // A listener that sets the value again while it is being announced nests a further
      // notification; nesting stops at five deep, so such a loop ends. The count drops back after
      // each notification, so changes made one after another are all announced.
      if (_count < 5)
      {
        _count++;
        try
        {
          if (this.PropertyChanged != null)
          {
            this.PropertyChanged(this, new PropertyChangedEventArgs(name));
          }
        }
        finally
        {
          _count--;
        }
      }
    }
    #endregion NotifyPropertyChanged

    public EntityAccessor EntityAccessor { get; set; }
    public string Key { get; set; }

    /// <summary>
    /// The current depth of nested PropertyChanged notifications for this instance.
    /// </summary>
    int _count = 0;

    public PropertyAccessor(string Key, EntityAccessor EntityAccessor)
    {
      this.EntityAccessor = EntityAccessor;
      this.Key = Key;
      object o = null;
      // A key missing from the entity leaves _Value null, so the property starts out clean.
      if (EntityAccessor.Entity.Attributes.TryGetValue(Key, out o))
      {
        _Value = o;
      }
    }

    /// <summary>
    /// The stored value is read again on each call, and a missing attribute counts as null. For
    /// example, with 5 stored, setting 6 makes the property dirty and setting 5 again makes it
    /// clean, because boxed values compare by value.
    /// </summary>
    public bool IsDirty
    {
      get
      {
        object o = null;
        this.EntityAccessor.Entity.Attributes.TryGetValue(this.Key, out o);
        return !object.Equals(_Value, o);
      }
    }

    private object _Value;
    public object Value
    {
      get
      {
        return _Value;
      }
      set
      {
        // Setting an equal value neither raises nor counts toward the five-deep limit.
        if (!object.Equals(_Value, value))
        {
          Tracer.Write("PropertyAccessor Value Set ", string.Format("{0} != {1}", _Value, value));
          _Value = value;
          RaisePropertyChanged("Value");
        }
        else
        {
          Tracer.Write("PropertyAccessor Value Set ", string.Format("{0} == {1}", _Value, value));
        }
      }
    }

    public T ValueAs<T>()
    {
      // This is a direct cast, so a null cast to a value type, or a boxed int cast to long,
      // throws.
      return (T)this.Value;
    }

    /// <summary>
    /// Some examples: an OptionSetValue of 3 gives "3", an EntityReference gives "Name (Id)", null
    /// gives "", and any type not listed gives its type name.
    /// </summary>
    public override string ToString()
    {
      var value = this.Value;

      if (value is bool
        || value is System.Boolean
        || value is string
        || value is int
        || value is Guid
        || value is DateTime)
      {
        return value.ToString();
      }
      else if (value is Microsoft.Xrm.Sdk.OptionSetValue)
      {
        return (value as Microsoft.Xrm.Sdk.OptionSetValue).Value.ToString();
      }
      else if (value is Microsoft.Xrm.Sdk.AliasedValue)
      {
        var val = value as Microsoft.Xrm.Sdk.AliasedValue;
        if (val.Value == null)
        {
          //this is realy false here, there could have been a join that found no record, because its a null value.
          return string.Format("{0}.{1}", val.EntityLogicalName, val.AttributeLogicalName);
        }
        else if (val.Value is string
          || val.Value is System.Boolean
          || val.Value is bool
          || val.Value is Guid)
        {
          return val.Value.ToString();
        }
        else if (val.Value is Microsoft.Xrm.Sdk.OptionSetValue)
        {
          return string.Format("{0}", (val.Value as Microsoft.Xrm.Sdk.OptionSetValue).Value);
        }
        else if (val.Value is Microsoft.Xrm.Sdk.EntityReference)
        {
          return string.Format("{0} ({1})", (val.Value as Microsoft.Xrm.Sdk.EntityReference).Name, (val.Value as Microsoft.Xrm.Sdk.EntityReference).Id);
        }
        else
        {
          return val.Value.GetType().Name;
        }
      }
      else if (value is Microsoft.Xrm.Sdk.EntityReference)
      {
        var er = value as Microsoft.Xrm.Sdk.EntityReference;
        return string.Format("{0} ({1})", er.Name, er.Id);
      }
      else if (value is Microsoft.Xrm.Sdk.Money)
      {
        return (value as Microsoft.Xrm.Sdk.Money).Value.ToString();
      }
      else if (value == null)
      {
        return "";
      }
      else
      {
        return value.GetType().Name;
      }

    }

  }
}
