/*
 * Decides, from the cached metadata of one entity attribute, which condition operators a user may
 * pick and which value editor each pick needs. SupportedConditionOperator builds the operator list
 * from the attribute's type code. ConditionManagerFor is then called with one of those operators
 * and returns a fresh editor, or null when no value is entered. Both methods read MetadataCache on
 * each call and share no state. An editor therefore reflects the cache as it stands at that
 * moment.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System;
	using System.Linq;

	public class ConditionValueManagerFactory
	{
		/// <summary>
		/// Lists the operators offered for one field, in display order. If the entity's metadata is
		/// not cached the list is empty. First throws when the attribute name is not on the entity.
		/// </summary>
		public static System.Collections.Generic.List<NamedConditionOperator> SupportedConditionOperator(string Entity, string Attribute)
		{
			// Operators are gathered as raw enum values first and paired with labels only at the
			// end. For example, an Integer attribute yields ten: Equal, NotEqual, Between,
			// NotBetween, GreaterEqual, GreaterThan, LessEqual, LessThan, Null, NotNull.
			var output = new System.Collections.Generic.List<ConditionOperator>();

			var emd = MetadataCache.GetEntityMetadata(Entity);
			if (emd != null)
			{
				AtributeMetadata target = emd.Atributes.First(f => f.LogicalName == Attribute);

				// Option and lookup types get In/NotIn, so several values can be chosen. Every
				// other type, State included, gets Equal/NotEqual.
				if (target.AttributeTypeCode == AttributeTypeCode.Picklist ||
					target.AttributeTypeCode == AttributeTypeCode.Lookup ||
					target.AttributeTypeCode == AttributeTypeCode.Owner ||
					target.AttributeTypeCode == AttributeTypeCode.Status ||
					target.AttributeTypeCode == AttributeTypeCode.Customer
					)
				{
					output.Add(ConditionOperator.In);
					output.Add(ConditionOperator.NotIn);
				}
				else
				{
					output.Add(ConditionOperator.Equal);
					output.Add(ConditionOperator.NotEqual);
				}

				// This switch adds to the In/NotIn or Equal/NotEqual pair chosen above and never
				// replaces it. Types without a case, such as Boolean or Picklist, keep only that
				// pair plus Null/NotNull.
				switch (target.AttributeTypeCode)
				{
					case AttributeTypeCode.Memo:
					case AttributeTypeCode.String:
						output.AddRange(new ConditionOperator[] 
						{ 
							ConditionOperator.Like, ConditionOperator.NotLike,
							ConditionOperator.BeginsWith, ConditionOperator.DoesNotBeginWith,
							ConditionOperator.EndsWith, ConditionOperator.DoesNotEndWith
						});
						break;
					case AttributeTypeCode.DateTime:
						output.AddRange(new ConditionOperator[]{
							ConditionOperator.GreaterThan,
							ConditionOperator.GreaterEqual,
							ConditionOperator.Last7Days,
							ConditionOperator.LastMonth,
							ConditionOperator.LastWeek,
							ConditionOperator.LastXDays,
							ConditionOperator.LastXHours,
							ConditionOperator.LastXMonths,
							ConditionOperator.LastXWeeks,
							ConditionOperator.LastXYears,
							ConditionOperator.LastYear,
							ConditionOperator.LessEqual,
							ConditionOperator.LessThan,
							ConditionOperator.Next7Days,
							ConditionOperator.NextMonth,
							ConditionOperator.NextWeek,
							ConditionOperator.NextXDays,
							ConditionOperator.NextXHours,
							ConditionOperator.NextXMonths,
							ConditionOperator.NextXWeeks,
							ConditionOperator.NextXYears,
							ConditionOperator.NextYear,
							ConditionOperator.ThisMonth,
							ConditionOperator.ThisWeek,
							ConditionOperator.ThisYear,
							ConditionOperator.Today,
							ConditionOperator.Tomorrow,
							ConditionOperator.Yesterday
						});
						break;
					case AttributeTypeCode.Decimal:
					case AttributeTypeCode.Double:
					case AttributeTypeCode.Integer:
					case AttributeTypeCode.Money:
					case AttributeTypeCode.BigInt:
						output.AddRange(new ConditionOperator[]{
							ConditionOperator.Between,
							ConditionOperator.NotBetween,
							ConditionOperator.GreaterEqual,
							ConditionOperator.GreaterThan,
							ConditionOperator.LessEqual,
							ConditionOperator.LessThan
						});
						break;
					// Owner gets the current-user operators on top of In/NotIn. With ParentView
					// added below, an Owner field offers seven operators.
					case AttributeTypeCode.Owner:
						output.Add(ConditionOperator.EqualUserId);
						output.Add(ConditionOperator.NotEqualUserId);
						break;
				}

				// Null/NotNull are offered for every type that has metadata.
				output.Add(ConditionOperator.Null);
				output.Add(ConditionOperator.NotNull);

				// ParentView is offered only for key-like types. Uniqueidentifier qualifies here
				// even though it gets no value editor below.
				if (
					target.AttributeTypeCode == AttributeTypeCode.Lookup ||
					target.AttributeTypeCode == AttributeTypeCode.Owner ||
					target.AttributeTypeCode == AttributeTypeCode.Uniqueidentifier ||
					target.AttributeTypeCode == AttributeTypeCode.Customer
					)
				{
					// A Uniqueidentifier attribute therefore ends with five entries: Equal,
					// NotEqual, Null, NotNull, ParentView.
					output.Add(ConditionOperator.ParentView);
				}
			}

			// The display name comes from each operator's description, so the operator's value and
			// label stay paired.
			return output.Select(g => new NamedConditionOperator { Name = g.GetDescription(), Value = g }).ToList();
		}

		/// <summary>
		/// Returns the value editor for an operator, or null when the operator takes no value or
		/// the type has no branch.
		/// </summary>
		public static IConditionValueManager ConditionManagerFor(string Entity, string Attribute, ConditionOperator Operator)
		{
			// These three operator checks run before any metadata lookup. Null, NotNull and
			// ParentView therefore never throw for an unknown attribute or a missing cache entry.
			if (Operator == ConditionOperator.Null || Operator == ConditionOperator.NotNull)
			{
				return null;
			}
			else if (Operator == ConditionOperator.ParentView)
			{
				// The parental editor keeps the entity and attribute names so it can list the
				// parent's lookups later.
				return new ParentalConditionValueManager(Entity, Attribute);
			}
			else if (Operator == ConditionOperator.Between || Operator == ConditionOperator.NotBetween)
			{
				// Two values, low then high, each held by the field's own single-value editor.
				var from = ConditionManagerFor(Entity, Attribute, ConditionOperator.Equal);
				// The two recursive calls build separate editors, so From and To never share one
				// instance. If the single-value call returns null, no range editor is built.
				return from == null ? null : new BetweenConditionValueManager { From = from, To = ConditionManagerFor(Entity, Attribute, ConditionOperator.Equal) };
			}
			else
			{
				EntityMetadata emd = MetadataCache.GetEntityMetadata(Entity);
				if (emd != null)
				{
					// First throws here when the attribute name is not on the entity, unlike the
					// operator checks above.
					AtributeMetadata target = emd.Atributes.First(f => f.LogicalName == Attribute);

					if (target.AttributeTypeCode == AttributeTypeCode.String ||
						target.AttributeTypeCode == AttributeTypeCode.Memo
					)
					{
						// Contains and DoesNotContain are accepted here although
						// SupportedConditionOperator does not offer them. Other operators on a
						// text field reach the final return null.
						if (new ConditionOperator[] {
						ConditionOperator.Equal,
						ConditionOperator.NotEqual,
						ConditionOperator.Like,
						ConditionOperator.NotLike,
						ConditionOperator.Contains,
						ConditionOperator.DoesNotContain,
						ConditionOperator.BeginsWith,
						ConditionOperator.DoesNotBeginWith,
						ConditionOperator.EndsWith,
						ConditionOperator.DoesNotEndWith
					}.Contains(Operator))
						{
							return new StringConditionValueManager();
						}
					}
					else if (target.AttributeTypeCode == AttributeTypeCode.DateTime)
					{
						// DateTime splits into three groups: a date picker for comparisons, no
						// value for fixed periods, and a whole-number count for the "X" periods.
						if (new ConditionOperator[] { 
						ConditionOperator.Equal,
						ConditionOperator.NotEqual,
						ConditionOperator.GreaterThan,
						ConditionOperator.GreaterEqual,
						ConditionOperator.LessEqual,
						ConditionOperator.LessThan
					}.Contains(Operator))
						{
							return new DateConditionValueManager();
						}
						else if (new ConditionOperator[] {
						ConditionOperator.Last7Days,
						ConditionOperator.LastMonth,
						ConditionOperator.Next7Days,
						ConditionOperator.LastYear,
						ConditionOperator.ThisMonth,
						ConditionOperator.ThisWeek,
						ConditionOperator.ThisYear,
						ConditionOperator.Today,
						ConditionOperator.Tomorrow,
						ConditionOperator.Yesterday,
						ConditionOperator.NextYear,	
						ConditionOperator.LastWeek,
						ConditionOperator.NextMonth,
						ConditionOperator.NextWeek
					}.Contains(Operator))
						{
							// Fixed periods such as Today or LastWeek carry their range in the
							// operator itself, so they need no value.
							return null;
						}
						else if (new ConditionOperator[] {
						ConditionOperator.LastXDays,
						ConditionOperator.LastXHours,
						ConditionOperator.LastXMonths,
						ConditionOperator.LastXWeeks,
						ConditionOperator.LastXYears,
						ConditionOperator.NextXYears,
						ConditionOperator.NextXDays,
						ConditionOperator.NextXHours,
						ConditionOperator.NextXMonths,
						ConditionOperator.NextXWeeks
					}.Contains(Operator))
						{
							// For example, LastXDays with a count of 3 needs only the integer 3,
							// so the integer editor is reused for date attributes.
							return new IntegerConditionValueManager();
						}

					}
					else if (target.AttributeTypeCode == AttributeTypeCode.Decimal ||
						target.AttributeTypeCode == AttributeTypeCode.Money
					)
					{
						// This branch and the Integer and BigInt branches below do not check the
						// operator. Any operator still unhandled at this point gets the type's
						// numeric editor.
						return new DecimalConditionValueManager();
					}
					else if (target.AttributeTypeCode == AttributeTypeCode.Integer)
					{
						return new IntegerConditionValueManager();
					}
					else if (target.AttributeTypeCode == AttributeTypeCode.BigInt)
					{
						return new BigIntegerConditionValueManager();
					}
					else if (target.AttributeTypeCode == AttributeTypeCode.Boolean)
					{
						return new BooleanConditionValueManager();
					}
					else if (target.AttributeTypeCode == AttributeTypeCode.State ||
						target.AttributeTypeCode == AttributeTypeCode.Status ||
						target.AttributeTypeCode == AttributeTypeCode.Picklist
					)
					{
						// Option-set types share one editor that holds several selected values.
						// This matches the In/NotIn operators offered for Picklist and Status.
						return new ValueReferenceConditionValueManager();
					}
					else if (target.AttributeTypeCode == AttributeTypeCode.Lookup ||
						target.AttributeTypeCode == AttributeTypeCode.Owner ||
						target.AttributeTypeCode == AttributeTypeCode.Customer
					)
					{
						// Lookup, Owner and Customer return this editor for every remaining
						// operator, EqualUserId and NotEqualUserId included.
						return new EntityReferenceConditionValueManager();
					}
				}

				// Reached when metadata is missing or the type or operator matches no branch
				// above.
				return null;
			}
		}
	}
}
