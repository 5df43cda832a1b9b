using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using VallaZa.Wpf.Crm2011.Models.ConditionValueManagers;

namespace VallaZa.Wpf.Crm2011.Models
{
    /// <summary>
    /// Serializable version of the System.ConditionExpression
    /// Encapsulates condition information used in queries to express criteria
    /// </summary>
	[Serializable,XmlInclude(typeof(ValueReference))]
    [System.Xml.Serialization.XmlInclude(typeof(Models.EntityReference))]
    public class ConditionExpression : INotifyPropertyChanged
    {
        #region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(String name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		} 

		#endregion

        #region Properties

		private string _AttributeName;
        /// <summary>
        /// Logical Name of the Attribute
        /// </summary>
        [XmlAttribute]
		public String AttributeName
		{
			get { return _AttributeName; }
			set
			{
				if (_AttributeName != value)
				{
					_AttributeName = value;
					_AttributeDisplayName = null;
					RaisePropertyChanged("AttributeName");
				}
			}
		}
		private string _AttibuteEntity;

        /// <summary>
        /// Logical Name of the Entity the attribute belongs to
        /// </summary>
        [XmlAttribute]
		public string AttibuteEntity
		{
			get { return _AttibuteEntity; }
			set
			{
				if (_AttibuteEntity != value)
				{
					_AttibuteEntity = value;
					_AttributeDisplayName = null;
					RaisePropertyChanged("AttibuteEntity");
				}
			}
		}
		private string _AttributeDisplayName;

        /// <summary>
        /// Readable Name of the Entity the attribute belongs to
        /// </summary>
        [XmlIgnore]
		public string AttributeDisplayName
		{
			get
			{
				if (_AttributeDisplayName == null)
				{
					// Resolved from the metadata cache on first read and then kept until
					// AttributeName or AttibuteEntity changes. First throws when no cached
					// attribute has that logical name.
					_AttributeDisplayName = MetadataCache.GetEntityMetadata(AttibuteEntity).Atributes.First(g => g.LogicalName == AttributeName).DisplayName;
				}
				return _AttributeDisplayName;
			}
		}

		private ConditionOperator _Operator;
        /// <summary>
        /// Operator expressing the condition associated with the attribute
        /// Includes: Equals, Like, Between, ...
        /// </summary>
        [XmlAttribute]
        public ConditionOperator Operator
        {
            get { return _Operator; }
            set
            {
                if (_Operator != value)
                {
                    _Operator = value;
                    RaisePropertyChanged("Operator");

                    // The manager is picked by entity, attribute and the new operator.
                    // AttibuteEntity and AttributeName must therefore be set before Operator, or
                    // the lookup uses stale or null names.
                    var valueManager = ConditionValueManagerFactory.ConditionManagerFor(AttibuteEntity, AttributeName, value);

                    // Replaced only when the factory returns null, when there is no current
                    // manager, or when the type differs. A manager of the same type is kept as it
                    // is, along with any values it already holds.
                    if (valueManager == null || ValueManager == null || (ValueManager != null && ValueManager.GetType() != valueManager.GetType()))
                    {
                        ValueManager = valueManager;
                    }
                }
            }
        }

        /// <summary>
        /// A compilation of the Operators avalible for this attribute
        /// </summary>
        [XmlIgnore]
        public List<NamedConditionOperator> AvailableOperators
        {
            get
            {
                // Computed on every read and not cached.
                return ConditionValueManagerFactory.SupportedConditionOperator(AttibuteEntity, AttributeName);
            }
        }

        private IConditionValueManager _ValueManager;
        /// <summary>
        /// Condition Value Manager to manage the Possible values of the conditional operator
        /// For example:
        /// Boolean moths
        /// like queries (supporting seqences)
        /// In/Not in queries (supporting A collection of values)
        /// </summary>
        public IConditionValueManager ValueManager
        {
            get { return _ValueManager; }
            set
            {
                if (_ValueManager != value)
                {
                    _ValueManager = value;
                    RaisePropertyChanged("ValueManager");
                }
            }
        }

		#endregion Properties

        /// <summary>
        /// Builds a Microsoft.Xrm.Sdk.Query.ConditionExpression from this serializable object
        /// </summary>
        /// <param name="Parent"></param>
        /// <returns></returns>
        public Microsoft.Xrm.Sdk.Query.ConditionExpression ToMicrosoft(Microsoft.Xrm.Sdk.Entity Parent)
        {
            Microsoft.Xrm.Sdk.Query.ConditionExpression retVal = new Microsoft.Xrm.Sdk.Query.ConditionExpression();

            retVal.AttributeName = this.AttributeName;
            retVal.Operator = (Microsoft.Xrm.Sdk.Query.ConditionOperator)this.Operator;

            if (ValueManager != null)
            {
                // The manager writes the condition values onto the SDK condition, using the parent
                // entity. Without a manager the condition carries only the attribute name and the
                // operator.
                ValueManager.Manage(retVal, Parent);
            }
            return retVal;
        }

    }
}
