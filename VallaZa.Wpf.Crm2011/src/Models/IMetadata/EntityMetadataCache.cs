/*
 * Converts Crm SDK entity metadata into serializable, flattened snapshots. An EntityMetadataCache
 * holds an array of EntityMetadataOverview summaries with version and hash fields.
 * MetadataEntityDetailed extends a summary with one AtributeMetadata per usable attribute. Both
 * constructors copy values from the SDK objects and use fallbacks where values are missing.
 * Conversion failures are logged through NLog and are not rethrown, so a caller can receive a
 * partly filled object.
 */
using Microsoft.Xrm.Sdk.Metadata;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VallaZa.Wpf.Common.Metadata;

namespace VallaZa.Wpf.Crm2011.Models.IMetadata
{
	using AttributeTypeCode = Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode;

	/// <summary>
	/// Root object of the summary cache. FileVersion is compared against MetadataCacheVersion to
	/// decide whether a stored cache is stale.
	/// </summary>
	[Serializable]
	public class EntityMetadataCache
	{
		/// <summary>
		/// This should be updated to flag to refresh any cached issues
		/// </summary>
		public const Int32 MetadataCacheVersion = 3;

		public Int32 FileVersion
		{
			get;
			set;
		}

		public String CRMVersion
		{
			get;
			set;
		}

		public String Hash
		{
			get;
			set;
		}

		public EntityMetadataOverview[] Entities
		{
			get;
			set;
		}

		public EntityMetadataCache()
		{

		}
	}

	/// <summary>
	/// Lightweight, XML-friendly copy of one entity's metadata, used where only names, icons and
	/// flags are needed.
	/// </summary>
	[Serializable]
	public class EntityMetadataOverview : IMetadataEntity
	{
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public string DisplayName
		{
			get;
			set;
		}

		public string CollectionDisplayName
		{
			get;
			set;
		}

		[XmlAttribute]
		public string LogicalName
		{
			get;
			set;
		}

		[XmlAttribute]
		public string PrimaryIdAttribute
		{
			get;
			set;
		}

		[XmlAttribute]
		public string PrimaryNameAttribute
		{
			get;
			set;
		}

		[XmlAttribute]
		public int ObjectTypeCode
		{
			get;
			set;
		}

		public string IconLargeName
		{
			get;
			set;
		}

		public string IconMediumName
		{
			get;
			set;
		}

		public string IconSmallName
		{
			get;
			set;
		}

		public Boolean? IsChildEntity
		{
			get;
			set;
		}

		public Boolean? IsIntersect
		{
			get;
			set;
		}

		[XmlAttribute]
		public Boolean IsValidForAdvancedFind
		{
			get;
			set;
		}

		public EntityMetadataOverview()
		{

		}

		/// <summary>
		/// When a localized display label is missing, the logical name is used instead, so
		/// DisplayName and CollectionDisplayName are never left null because of a missing label.
		/// Any exception is logged, and every property assigned up to the failure point keeps its
		/// value.
		/// </summary>
		public EntityMetadataOverview(Microsoft.Xrm.Sdk.Metadata.EntityMetadata meta) : this()
		{
			try
			{
				if(meta.DisplayName != null && meta.DisplayName.UserLocalizedLabel != null)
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
				// If the SDK reports no type code, ObjectTypeCode stays at the int default of 0.
				if (meta.ObjectTypeCode.HasValue)
				{
					if (meta.ObjectTypeCode.HasValue)
					{
						this.ObjectTypeCode = meta.ObjectTypeCode.Value;
					}
				}
				IconLargeName = meta.IconLargeName;
				IconMediumName = meta.IconMediumName;
				IconSmallName = meta.IconSmallName;
				IsChildEntity = meta.IsChildEntity;
				IsIntersect = meta.IsIntersect;
				// An unset flag counts as valid, so entities whose metadata omits this flag still
				// appear in advanced find.
				IsValidForAdvancedFind = meta.IsValidForAdvancedFind.HasValue ? meta.IsValidForAdvancedFind.Value : true;
			}catch(Exception ex)
			{
				logger.Error(ex);
			}
		}
	}

	/// <summary>
	/// Full entity snapshot with its attribute list. It carries its own Hash and FileVersion so
	/// each entity can be checked for staleness on its own.
	/// </summary>
	[Serializable]
	public class MetadataEntityDetailed : EntityMetadataOverview
	{
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public List<AtributeMetadata> Atributes
		{
			get;
			set;
		}

		[XmlIgnore]
		private List<AtributeMetadata> _SortedAtributes;

		/// <summary>
		/// Built on the first read by ordering Atributes by ComboBoxText, then cached. Items added
		/// to Atributes after that first read do not appear here.
		/// </summary>
		[XmlIgnore]
		public List<AtributeMetadata> SortedAtributes
		{
			get
			{
				if(_SortedAtributes == null)
				{
					_SortedAtributes = this.Atributes.OrderBy((f) => f.ComboBoxText).ToList();
				}
				return _SortedAtributes;
			}
		}

		public String Hash
		{
			get;
			set;
		}

		public Int32 FileVersion
		{
			get;
			set;
		}

		public MetadataEntityDetailed() : base()
		{
			Atributes = new List<AtributeMetadata>();
		}

		/// <summary>
		/// Attributes are processed in LogicalName order. Each attribute is converted inside its
		/// own try block, so a failure drops only that attribute and the rest are still added. The
		/// outer try handles failures while enumerating meta.Attributes.
		/// </summary>
		public MetadataEntityDetailed(string hash, Microsoft.Xrm.Sdk.Metadata.EntityMetadata meta, Int32 Version) : base(meta)
		{
			Atributes = new List<AtributeMetadata>();
			Hash = hash;
			FileVersion = Version;
			try
			{
				foreach (var a in meta.Attributes.OrderBy((f) => f.LogicalName))
				{
					try
					{
						// Attributes with no AttributeType are skipped entirely.
						if (a.AttributeType.HasValue)
						{
							AtributeMetadata meta2 = new AtributeMetadata();
							if (a.DisplayName != null && a.DisplayName.UserLocalizedLabel != null)
							{
								meta2.DisplayName = a.DisplayName.UserLocalizedLabel.Label;
							}
							else
							{
								meta2.DisplayName = a.LogicalName;
							}
							// If MetadataId is null, .Value throws. The inner catch then logs the
							// error and the attribute is left out.
							meta2.AtributeMetadataId = a.MetadataId.Value;
							meta2.LogicalName = a.LogicalName;
							// This is a numeric cast into the application's own AttributeTypeCode
							// enum, so the two enums must keep matching underlying values.
							meta2.AttributeTypeCode = (Models.AttributeTypeCode)a.AttributeType.Value;
							meta2.IsValidForAdvancedFind = a.IsValidForAdvancedFind != null ? a.IsValidForAdvancedFind.Value : true;
							meta2.IsValidForRead = a.IsValidForRead.GetValueOrDefault();
							meta2.IsValidForCreate = a.IsValidForCreate.GetValueOrDefault();
							meta2.IsValidForUpdate = a.IsValidForUpdate.GetValueOrDefault();
							meta2.AttributeOf = a.AttributeOf;

							// Picklist, State and Status attributes copy every option's label and
							// value in the SDK's order. If any option has no user-localized label,
							// the resulting exception drops the whole attribute.
							if (a.AttributeType.Value == AttributeTypeCode.Picklist)
							{
								PicklistAttributeMetadata pam = a as PicklistAttributeMetadata;
								meta2.Options = new Option[pam.OptionSet.Options.Count];
								for (var v = 0; v < pam.OptionSet.Options.Count; v++)
								{
									var o = pam.OptionSet.Options[v];
									meta2.Options[v] = new Option(o.Label.UserLocalizedLabel.Label, o.Value.Value);
								}
							}
							else if (a.AttributeType.Value == AttributeTypeCode.Boolean)
							{
								BooleanAttributeMetadata bam = a as BooleanAttributeMetadata;
								// Options are always stored as exactly two entries, the true
								// option first and the false option second.
								meta2.Options = new Option[]
								{
									new Option(bam.OptionSet.TrueOption.Label.UserLocalizedLabel.Label, bam.OptionSet.TrueOption.Value.Value),
									new Option(bam.OptionSet.FalseOption.Label.UserLocalizedLabel.Label, bam.OptionSet.FalseOption.Value.Value)
								};
							}
							else if (a.AttributeType.Value == AttributeTypeCode.State)
							{
								StateAttributeMetadata sam = a as StateAttributeMetadata;
								meta2.Options = new Option[sam.OptionSet.Options.Count];
								for (var v = 0; v < sam.OptionSet.Options.Count; v++)
								{
									var o = sam.OptionSet.Options[v];
									meta2.Options[v] = new Option(o.Label.UserLocalizedLabel.Label, o.Value.Value);
								}
							}
							else if (a.AttributeType.Value == AttributeTypeCode.Status)
							{
								StatusAttributeMetadata sam = a as StatusAttributeMetadata;
								meta2.Options = new Option[sam.OptionSet.Options.Count];
								for (var v = 0; v < sam.OptionSet.Options.Count; v++)
								{
									var o = sam.OptionSet.Options[v];
									meta2.Options[v] = new Option(o.Label.UserLocalizedLabel.Label, o.Value.Value);
								}
							}
							else if (a.AttributeType.Value == AttributeTypeCode.Customer)
							{
								LookupAttributeMetadata lam = a as LookupAttributeMetadata;
								// A lookup with no target entities is skipped by continue, so it
								// is never added to Atributes.
								if (lam.Targets == null || lam.Targets.Length == 0)
								{
									continue;
								}
								meta2.LookupEntityNames = lam.Targets;
							}
							else if (a.AttributeType.Value == AttributeTypeCode.Lookup)
							{
								LookupAttributeMetadata lam = a as LookupAttributeMetadata;
								if (lam.Targets == null || lam.Targets.Length == 0)
								{
									continue;
								}
								meta2.LookupEntityNames = lam.Targets;
							}
							else if (a.AttributeType.Value == AttributeTypeCode.Uniqueidentifier)
							{
								// A unique identifier attribute is treated as a lookup to its own
								// entity.
								meta2.LookupEntityNames = new string[] { a.EntityLogicalName };
							}
							this.Atributes.Add(meta2);
						}
					}
					catch (Exception ex)
					{
						logger.Error(ex);
					}
				}
			}catch(Exception ex)
			{
				logger.Error(ex);
			}
		}
	}
}
