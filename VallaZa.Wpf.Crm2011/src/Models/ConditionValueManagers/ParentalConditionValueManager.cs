namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Xml.Serialization;

	/// <summary>
	/// Builds a condition from a value read off a parent record, either the parent's own Id or one
	/// of its lookup fields.
	/// </summary>
	public class ParentalConditionValueManager : IConditionValueManager, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string Property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(Property));
			}
		}
		public string Entity { get; set; }
		public string Attribute { get; set; }

		/// <summary>
		/// This parameterless constructor is kept for XML serialization.
		/// </summary>
		public ParentalConditionValueManager() { }

		public ParentalConditionValueManager(string Entity, string Attribute)
		{
			this.Entity = Entity;
			this.Attribute = Attribute;
		}

		/// <summary>
		/// Rebuilt from metadata on every get and left out of serialization.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public List<Models.EntityReference> RelatedLookups
		{
			get
			{
				List<Models.EntityReference> output = new List<Models.EntityReference>();

				EntityMetadata emd = MetadataCache.GetEntityMetadata(Entity);

				if (emd != null)
				{
					AtributeMetadata target = emd.Atributes.FirstOrDefault(g => g.LogicalName == Attribute);

					// Guid.Empty marks "use the parent record's own Id" in Manage.
					output.Add(new Models.EntityReference { Name = "Record ID", Id = Guid.Empty });

					// Lookups are sorted by display name. EntityName holds the lookup's logical
					// name, and Id holds its metadata id. An attribute missing from the cache gets
					// only "Record ID".
					foreach (AtributeMetadata amd in emd.Atributes.Where(f => target != null && f.LookupEntityNames != null && f.LookupEntityNames.Length > 0).OrderBy(f => f.DisplayName))
					{
						foreach (string n in amd.LookupEntityNames)
						{

							EntityMetadata remd = MetadataCache.GetEntityMetadata(n);

							// A lookup with several target entities can add several entries. An
							// Owner target matches any lookup to systemuser. A target without lookup
							// names, such as an Owner field, gets one pass that no name matches.
							foreach (string targetSchema in target.LookupEntityNames ?? new string[] { string.Empty })
							{
								if ((target.AttributeTypeCode == AttributeTypeCode.Owner && remd.LogicalName == "systemuser")
									|| targetSchema == n)
								{
									output.Add(new Models.EntityReference
									{
										EntityName = amd.LogicalName,
										Id = amd.AtributeMetadataId,
										Name = string.Format("{0} ({1})", amd.DisplayName, remd.DisplayName)
									});
								}
							}
						}
					}
				}

				return output;
			}
		}

		public override bool IsReady
		{
			get { return Value != null; }
		}

		private EntityReference _Value;
		public EntityReference Value//the entity reference as managed in this condition manager is the entity reference being used for the parent filter
		{
			get
			{
				return _Value;
			}
			set
			{
				if (_Value != value)
				{
					_Value = value;
					RaisePropertyChanged("Value");
				}
			}
		}


		public override void Manage(Microsoft.Xrm.Sdk.Query.ConditionExpression mscrm, Microsoft.Xrm.Sdk.Entity Parent)
		{
			// The operator is always replaced with Equal, so the query never sends ParentView
			// itself.
			mscrm.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.Equal;

			if (Value != null)
			{
				if (Value.Id == Guid.Empty)
				{
					mscrm.Values.Add(Parent.Id.ToString());
				}
				else
				{
					// EntityName holds the parent's attribute name here, not an entity name.
					if (Parent.Attributes.ContainsKey(Value.EntityName))
					{
						object o = Parent.Attributes[Value.EntityName];
						if (o is Microsoft.Xrm.Sdk.EntityReference)
						{
							mscrm.Values.Add((o as Microsoft.Xrm.Sdk.EntityReference).Id.ToString());
						}
						else if (o is Guid)
						{
							mscrm.Values.Add(o.ToString());
						}
						else
						{
							// Only EntityReference and Guid values are accepted as keys.
							throw new NotImplementedException("Drill in Key type not supported: " + o.GetType().Name);
						}
					}
					else
					{
						throw new NotImplementedException("Record does not contain drill in Key: " + Value.EntityName);
					}

				}
			}
			else
			{
				// Manage must not run before a key is chosen.
				throw new NotImplementedException("Drill in key Not set");
			}
		}

	}
}
