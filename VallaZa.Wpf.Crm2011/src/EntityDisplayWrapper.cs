/*
 * Turns one attribute of a CRM Entity into display text through a string indexer. The lookup order
 * is the server's formatted value first, then an EntityReference's name or, failing that, its Id.
 * After that comes an AliasedValue, unwrapped the same way, and finally Convert.ToString of the
 * raw value.
 */
using Microsoft.Xrm.Sdk;
using System;

namespace VallaZa.Wpf.Crm2011
{
    public class EntityDisplayWrapper
    {
        public Entity Entity { get; set; }

        public EntityDisplayWrapper(Entity e)
        {
            this.Entity = e;
        }

        public string this[string key]
        {
            get
            {
                // A missing attribute, or one whose value is null, gives an empty string, not null.
                if (Entity.Contains(key))
                {
                    // Formatted values win, so option sets, money and dates show the text the
                    // server formatted rather than the raw value.
                    if (Entity.FormattedValues.ContainsKey(key))
                    {
                        return Entity.FormattedValues[key];
                    }

                    var o = Entity.Attributes[key];

                    if (o is EntityReference)
                    {
                        var r = o as EntityReference;

                        if (!string.IsNullOrEmpty(r.Name))
                        {
                            return r.Name;
                        }

                        return r.Id.ToString();
                    }
                    else if (o is AliasedValue)
                    {
                        var av = o as AliasedValue;

                        // Aliased values come from linked entities in a query; a reference inside
                        // one gets the same name-or-Id treatment.
                        if (av.Value is EntityReference)
                        {
                            var r = av.Value as EntityReference;

                            if (!string.IsNullOrEmpty(r.Name))
                            {
                                return r.Name;
                            }
                            return r.Id.ToString();
                        }
                        else
                        {
                            return Convert.ToString(av.Value);
                        }
                    }

                    return Convert.ToString(o);
                }
                return string.Empty;
            }
        }
    }
}
