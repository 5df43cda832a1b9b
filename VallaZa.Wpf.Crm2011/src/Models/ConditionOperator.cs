namespace VallaZa.Wpf.Crm2011.Models
{
	/// <summary>
	/// The SDK's condition operators the editors offer, with the SDK's values so a cast converts them, plus
	/// ParentView (a value taken from the parent record, sent as Equal).
	/// </summary>
	public enum ConditionOperator
	{
		Equal = 0, NotEqual = 1, GreaterThan = 2, LessThan = 3, GreaterEqual = 4, LessEqual = 5, Like = 6, NotLike = 7,
		In = 8, NotIn = 9, Between = 10, NotBetween = 11, Null = 12, NotNull = 13,
		Yesterday = 14, Today = 15, Tomorrow = 16, Last7Days = 17, Next7Days = 18, LastWeek = 19, ThisWeek = 20, NextWeek = 21,
		LastMonth = 22, ThisMonth = 23, NextMonth = 24, LastYear = 28, ThisYear = 29, NextYear = 30,
		LastXHours = 31, NextXHours = 32, LastXDays = 33, NextXDays = 34, LastXWeeks = 35, NextXWeeks = 36,
		LastXMonths = 37, NextXMonths = 38, LastXYears = 39, NextXYears = 40, EqualUserId = 41, NotEqualUserId = 42,
		Contains = 49, DoesNotContain = 50, BeginsWith = 54, DoesNotBeginWith = 55, EndsWith = 56, DoesNotEndWith = 57,
		ParentView = 1000
	}
}
