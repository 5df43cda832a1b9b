using System;

namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// Put on the entry assembly; Name selects the product's activation folder and is sent to the
    /// activation service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ProductNameAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
