/*
 * XAML markup extension that lets a converter parameter come from a binding. It wraps the value
 * binding and the parameter binding in a MultiBinding, hands Converter to a
 * MultiValueConverterAdapter, and returns the value that the MultiBinding provides.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace VallaZa.Wpf.Common.Converters
{
    public class ConverterBindableParameter : MarkupExtension
    {
        public Binding Binding { get; set; }
        public IValueConverter Converter { get; set; }
        public Binding ConverterParameterBinding { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var multiBinding = new MultiBinding();
            // A null binding is skipped, so when Binding is null the parameter binding moves to
            // the first position.
            if (Binding != null)
            {
                multiBinding.Bindings.Add(Binding);
            }
            if (ConverterParameterBinding != null)
            {
                multiBinding.Bindings.Add(ConverterParameterBinding);
            }
            var adapter = new MultiValueConverterAdapter { Converter = Converter };
            multiBinding.Converter = adapter;
            return multiBinding.ProvideValue(serviceProvider);
        }
    }
}
