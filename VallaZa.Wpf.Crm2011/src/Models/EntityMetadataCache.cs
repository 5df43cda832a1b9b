/*
 * Converts CRM SDK entity metadata into plain serializable classes. EntityMetadataCache bundles an
 * EntityMetadata array with version, CRM version and hash values. Each EntityMetadata holds a list
 * of AtributeMetadata, and option-style attributes carry Option arrays. The converting constructor
 * walks the SDK attributes in logical-name order. For each one it copies labels (falling back to
 * logical names), flags and the type code, then fills options or lookup targets by attribute type.
 * An exception for one attribute is logged and only that attribute is dropped. An exception
 * outside the loop is logged and ends conversion with whatever was filled so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Xml.Schema;
using System.Xml;
using VallaZa.Wpf.Crm2011.Properties;

namespace VallaZa.Wpf.Crm2011.Models
{
    /// <summary>
    /// Holder Class that is serialized to hold the metadata information.
    /// </summary>
	[Serializable]
	public class EntityMetadataCache
	{
        /// <summary>
        /// A const is not serialized; the FileVersion property is what a written cache carries.
        /// </summary>
        public const int MetadataCacheVersion = 3;
		public int FileVersion { get; set; }
		public string CRMVersion { get; set; }
		public string Hash { get; set; }
		public EntityMetadata[] Entities { get; set; }
	}

	[Serializable]
	public class EntityMetadata
	{
        public EntityMetadata()
        {
            // The list is created first so the SDK-converting constructor, which chains here
            // through this(), can Add to it.
            Atributes = new List<AtributeMetadata>();
        }

        public EntityMetadata(Microsoft.Xrm.Sdk.Metadata.EntityMetadata meta)
            : this()
        {
            // Any exception in the entity-level copying is logged and swallowed, leaving the
            // object partly filled, for example with DisplayName set but Atributes empty.
            try
            {
                // With no user-localized label, the logical name is used instead, so an entity
                // "account" without a label shows as "account".
                if (meta.DisplayName != null && meta.DisplayName.UserLocalizedLabel != null)
                {
                    DisplayName = meta.DisplayName.UserLocalizedLabel.Label;
                }
                else
                {
                    DisplayName = meta.LogicalName;
                }
                
                if (meta.DisplayCollectionName != null && meta.DisplayCollectionName.UserLocalizedLabel != null)
                {
                    CollectionDisplayName = meta.DisplayCollectionName.UserLocalizedLabel.Label;
                }
                else
                {
                    CollectionDisplayName = meta.LogicalName;
                }

                LogicalName = meta.LogicalName;
                PrimaryIdAttribute = meta.PrimaryIdAttribute;
                PrimaryNameAttribute = meta.PrimaryNameAttribute;

                // When the SDK gives no type code, ObjectTypeCode keeps its default of 0.
                if (meta.ObjectTypeCode != null)
                {
                    if (meta.ObjectTypeCode.HasValue)
                    {
                        ObjectTypeCode = meta.ObjectTypeCode.Value;
                    }
                }
                IconLargeName = meta.IconLargeName;
                IconMediumName = meta.IconMediumName;
                IconSmallName = meta.IconSmallName;
                IsChildEntity = meta.IsChildEntity;
                IsIntersect = meta.IsIntersect;
                // A missing IsValidForAdvancedFind counts as true, unlike the read, create and
                // update flags below, which default to false.
                IsValidForAdvancedFind = meta.IsValidForAdvancedFind.HasValue ? meta.IsValidForAdvancedFind.Value : true;

                // Ordering here means Atributes ends up sorted by logical name; the inner try
                // makes a failure affect only the current attribute.
                foreach (var a in meta.Attributes.OrderBy(f=>f.LogicalName))
                {
                    try
                    {
                        // Attributes with no AttributeType never reach Atributes.
                        if (a.AttributeType != null)
                        {
                            AtributeMetadata attribMeta = new AtributeMetadata();

                            if (a.DisplayName != null && a.DisplayName.UserLocalizedLabel != null)
                            {
                                attribMeta.DisplayName = a.DisplayName.UserLocalizedLabel.Label;
                            }
                            else
                            {
                                attribMeta.DisplayName = a.LogicalName;
                            }
                            
                            // If MetadataId has no value this throws; the inner catch logs it and
                            // the attribute is left out.
                            attribMeta.AtributeMetadataId = a.MetadataId.Value;
                            attribMeta.LogicalName = a.LogicalName;

                            // The two enums are converted by numeric value, so the local
                            // AttributeTypeCode must keep the SDK's numbering.
                            attribMeta.AttributeTypeCode = (AttributeTypeCode)a.AttributeType.Value;
                            
                            attribMeta.IsValidForAdvancedFind = a.IsValidForAdvancedFind != null ? a.IsValidForAdvancedFind.Value : true;
                            // GetValueOrDefault turns an unset flag into false.
                            attribMeta.IsValidForRead       = a.IsValidForRead.GetValueOrDefault();
                            attribMeta.IsValidForCreate     = a.IsValidForCreate.GetValueOrDefault();
                            attribMeta.IsValidForUpdate     = a.IsValidForUpdate.GetValueOrDefault();
                            attribMeta.AttributeOf          = a.AttributeOf;

                            // Picklist, State and Status each copy every option's user-localized
                            // label and integer value into a numeric Option. An option with no
                            // user-localized label throws, which drops the whole attribute through
                            // the catch.
                            if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Picklist)
                            {
                                var option = a as Microsoft.Xrm.Sdk.Metadata.PicklistAttributeMetadata;
                                attribMeta.Options = new Option[option.OptionSet.Options.Count];
                                for (int i = 0; i < option.OptionSet.Options.Count; i++)
                                {
                                    var opt = option.OptionSet.Options[i];
                                    attribMeta.Options[i] = new Option(opt.Label.UserLocalizedLabel.Label, opt.Value.Value);
                                    
                                }
                            }

                            else if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Boolean)
                            {
                                var option = a as Microsoft.Xrm.Sdk.Metadata.BooleanAttributeMetadata;

                                // Boolean attributes always get exactly two Options, the true
                                // option first and then the false one.
                                attribMeta.Options = new Option[] 
                                {
                                    new Option(option.OptionSet.TrueOption.Label.UserLocalizedLabel.Label, option.OptionSet.TrueOption.Value.Value),
                                    new Option(option.OptionSet.FalseOption.Label.UserLocalizedLabel.Label, option.OptionSet.FalseOption.Value.Value),
                                };
                            }
                            else if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.State)
                            {
                                var option = a as Microsoft.Xrm.Sdk.Metadata.StateAttributeMetadata;

                                attribMeta.Options = new Option[option.OptionSet.Options.Count];
                                for (int i = 0; i < option.OptionSet.Options.Count; i++)
                                {
                                    var opt = option.OptionSet.Options[i];
                                    attribMeta.Options[i] = new Option(opt.Label.UserLocalizedLabel.Label, opt.Value.Value);
                                    
                                }
                            }
                            else if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Status)
                            {
                                var option = a as Microsoft.Xrm.Sdk.Metadata.StatusAttributeMetadata;

                                attribMeta.Options = new Option[option.OptionSet.Options.Count];
                                for (int i = 0; i < option.OptionSet.Options.Count; i++)
                                {
                                    var opt = option.OptionSet.Options[i];
                                    attribMeta.Options[i] = new Option(opt.Label.UserLocalizedLabel.Label, opt.Value.Value);
                                    
                                }
                            }
                            else if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Lookup)
                            {
                                var link = a as Microsoft.Xrm.Sdk.Metadata.LookupAttributeMetadata;

                                // A lookup with no targets is skipped by continue, so it is never
                                // added to Atributes.
                                if (link.Targets == null || link.Targets.Length == 0)
                                {
                                    continue;
                                }
                                attribMeta.LookupEntityNames = link.Targets;
                            }
                            else if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Customer)
                            {
                                // Customer attributes are read as lookups and handled the same way
                                // as Lookup.
                                var link = a as Microsoft.Xrm.Sdk.Metadata.LookupAttributeMetadata;

                                if (link.Targets == null || link.Targets.Length == 0)
                                {
                                    continue;
                                }
                                attribMeta.LookupEntityNames = link.Targets;
                            }
                            else if (a.AttributeType.Value == Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Uniqueidentifier)
                            {
                                // A Uniqueidentifier attribute points at its own entity; for
                                // example, accountid on account gets a single target, "account".
                                attribMeta.LookupEntityNames = new string [] { a.EntityLogicalName };
                            }
                            // Reached only when no step above threw or continued.
                            Atributes.Add(attribMeta);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public string DisplayName { get; set; }

		public string CollectionDisplayName { get; set; }

		[XmlAttribute]
		public string LogicalName { get; set; }

		[XmlAttribute]
		public string PrimaryIdAttribute { get; set; }

		[XmlAttribute]
		public string PrimaryNameAttribute { get; set; }

		[XmlAttribute]
		public int ObjectTypeCode { get; set; }

		public string IconLargeName { get; set; }

		public string IconMediumName { get; set; }

		public string IconSmallName { get; set; }

		public Nullable<bool> IsChildEntity { get; set; }

		public Nullable<bool> IsIntersect { get; set; }
		
		[XmlAttribute]
		public bool IsValidForAdvancedFind { get; set; }

		public List<AtributeMetadata> Atributes { get; set; }

		/// <summary>
		/// Built on the first read of SortedAtributes and then kept, so later changes to Atributes
		/// are not reflected.
		/// </summary>
		[XmlIgnore]
		private List<AtributeMetadata> _SortedAtributes;

		[XmlIgnore]
		public List<AtributeMetadata> SortedAtributes
		{
			get
			{
				if (_SortedAtributes == null)
				{
					// Sorted by the combo-box text, for example "Account Name (name)", rather than
					// by logical name.
					_SortedAtributes = Atributes.OrderBy(f => f.ComboBoxText).ToList();
				}
				return _SortedAtributes;
			}
		}
	}

	[Serializable]
	public class AtributeMetadata
	{
		[XmlAttribute]
		public string DisplayName { get; set; }

		[XmlAttribute]
		public string LogicalName { get; set; }

		[XmlAttribute]
		public string AttributeOf { get; set; }

		/// <summary>
		/// ATribute is a EntityNameReference
		/// </summary>
		public string[] LookupEntityNames { get; set; }

		[XmlAttribute]
        public AttributeTypeCode AttributeTypeCode { get; set; }

		[XmlAttribute]
		public Guid AtributeMetadataId { get; set; }

		[XmlAttribute]
		public bool IsValidForAdvancedFind { get; set; }

		[XmlAttribute]
		public bool IsValidForRead { get; set; }

		[XmlAttribute]
		public bool IsValidForCreate { get; set; }

		[XmlAttribute]
		public bool IsValidForUpdate { get; set; }

		public Option[] Options { get; set; }


        [XmlIgnore]
        public string ComboBoxText
        {
            get
            {
                // The logical name is shown in brackets only when it differs from the display name
                // ignoring case. For example, "Account Name" and "name" give "Account Name
                // (name)", while "Name" and "name" give just "Name".
                if (!String.Equals(this.DisplayName, this.LogicalName, StringComparison.CurrentCultureIgnoreCase))
                {
					return String.Format("{0} ({1})", DisplayName, LogicalName);
                }
                return DisplayName;
            }
        }

		public override string ToString()
		{
			return ComboBoxText;
		}
	}
	[Serializable]
	public class Option
	{
		[XmlAttribute]
		public string Label { get; set; }

		[XmlAttribute]
		public string Value { get; set; }

		/// <summary>
		/// Only the int constructor sets this to true.
		/// </summary>
		[XmlAttribute]
		public bool IsNumeric { get; set; }

		public Option() { }

		public Option(string label, string value)
		{
			this.Label = label;
			this.Value = value;
		}
		public Option(string label, int value)
		{
			this.Label = label;
			this.Value = value.ToString();
			this.IsNumeric = true;
		}

		public override string ToString()
		{
			return Label;
		}
		/// <summary>
		/// Two Options are equal when their Value strings match, regardless of Label or IsNumeric;
		/// for example, ("Active", 0) equals ("Open", 0). Any other object falls back to reference
		/// equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Option)
			{
				return (obj as Option).Value == this.Value;
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// The hash uses Value alone, to match Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}
	}
}
