// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// the query classes, which build WQL text as Windows does; the host parses that text.
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
	public abstract class ManagementQuery : ICloneable
	{
		private string queryString;

		internal ManagementQuery()
		{
		}

		internal ManagementQuery(string query)
		{
			queryString = query;
		}

		public virtual string QueryLanguage { get; set; } = "WQL";

		public virtual string QueryString
		{
			get => queryString ?? "";
			set => queryString = value;
		}

		public abstract object Clone();

		public override string ToString() => QueryString;
	}

	public class ObjectQuery : ManagementQuery
	{
		public ObjectQuery()
		{
		}

		public ObjectQuery(string query) : base(query)
		{
		}

		public ObjectQuery(string language, string query) : base(query)
		{
			QueryLanguage = language;
		}

		public override object Clone() => new ObjectQuery(QueryLanguage, QueryString);
	}

	public class EventQuery : ManagementQuery
	{
		public EventQuery()
		{
		}

		public EventQuery(string query) : base(query)
		{
		}

		public EventQuery(string language, string query) : base(query)
		{
			QueryLanguage = language;
		}

		public override object Clone() => new EventQuery(QueryLanguage, QueryString);
	}

	public class WqlObjectQuery : ObjectQuery
	{
		public WqlObjectQuery()
		{
		}

		public WqlObjectQuery(string query) : base(query)
		{
		}

		public override string QueryLanguage => "WQL";

		public override object Clone() => new WqlObjectQuery(QueryString);
	}

	public class SelectQuery : WqlObjectQuery
	{
		private string className;
		private string condition;
		private StringCollection selectedProperties = new StringCollection();
		private string text;

		public SelectQuery()
		{
		}

		public SelectQuery(string queryOrClassName)
		{
			if (queryOrClassName != null && queryOrClassName.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase))
				QueryString = queryOrClassName;
			else
				className = queryOrClassName;
		}

		public SelectQuery(string className, string condition) : this(className, condition, null)
		{
		}

		public SelectQuery(string className, string condition, string[] selectedProperties)
		{
			this.className = className;
			this.condition = condition;
			if (selectedProperties != null) this.selectedProperties.AddRange(selectedProperties);
		}

		public SelectQuery(bool isSchemaQuery, string condition)
		{
			IsSchemaQuery = isSchemaQuery;
			this.condition = condition;
		}

		public string ClassName
		{
			get => className ?? "";
			set { className = value; text = null; }
		}

		public string Condition
		{
			get => condition ?? "";
			set { condition = value; text = null; }
		}

		public StringCollection SelectedProperties
		{
			get => selectedProperties;
			set { selectedProperties = value ?? new StringCollection(); text = null; }
		}

		public bool IsSchemaQuery { get; set; }

		public override string QueryString
		{
			get
			{
				if (text != null) return text;
				var sb = new StringBuilder("select ");
				if (selectedProperties.Count == 0) sb.Append('*');
				else
				{
					var names = new string[selectedProperties.Count];
					selectedProperties.CopyTo(names, 0);
					sb.Append(string.Join(",", names));
				}
				sb.Append(" from ").Append(ClassName);
				if (!string.IsNullOrEmpty(condition)) sb.Append(" where ").Append(condition);
				return sb.ToString();
			}
			set
			{
				text = value;
				var m = Regex.Match(value ?? "", @"^\s*select\s+(?<p>.+?)\s+from\s+(?<c>\S+)(\s+where\s+(?<w>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (!m.Success) return;
				className = m.Groups["c"].Value;
				condition = m.Groups["w"].Success ? m.Groups["w"].Value : null;
				selectedProperties = new StringCollection();
				string p = m.Groups["p"].Value.Trim();
				if (p != "*")
					foreach (var name in p.Split(',')) selectedProperties.Add(name.Trim());
			}
		}

		public override object Clone()
		{
			var copy = new SelectQuery(className, condition) { IsSchemaQuery = IsSchemaQuery, text = text };
			foreach (var p in selectedProperties) copy.selectedProperties.Add(p);
			return copy;
		}
	}

	public class RelatedObjectQuery : WqlObjectQuery
	{
		private string text;

		public RelatedObjectQuery()
		{
		}

		public RelatedObjectQuery(string queryOrSourceObject)
		{
			if (queryOrSourceObject != null && queryOrSourceObject.TrimStart().StartsWith("associators", StringComparison.OrdinalIgnoreCase))
				text = queryOrSourceObject;
			else
				SourceObject = queryOrSourceObject;
		}

		public RelatedObjectQuery(string sourceObject, string relatedClass)
			: this(sourceObject, relatedClass, null, null, null, null, null, false)
		{
		}

		public RelatedObjectQuery(string sourceObject, string relatedClass, string relationshipClass, string relatedQualifier,
			string relationshipQualifier, string relatedRole, string thisRole, bool classDefinitionsOnly)
		{
			SourceObject = sourceObject;
			RelatedClass = relatedClass;
			RelationshipClass = relationshipClass;
			RelatedQualifier = relatedQualifier;
			RelationshipQualifier = relationshipQualifier;
			RelatedRole = relatedRole;
			ThisRole = thisRole;
			ClassDefinitionsOnly = classDefinitionsOnly;
		}

		public RelatedObjectQuery(bool isSchemaQuery, string sourceObject, string relatedClass, string relationshipClass,
			string relatedQualifier, string relationshipQualifier, string relatedRole, string thisRole)
			: this(sourceObject, relatedClass, relationshipClass, relatedQualifier, relationshipQualifier, relatedRole, thisRole, false)
		{
			IsSchemaQuery = isSchemaQuery;
		}

		public string SourceObject { get; set; }
		public string RelatedClass { get; set; }
		public string RelationshipClass { get; set; }
		public string RelatedQualifier { get; set; }
		public string RelationshipQualifier { get; set; }
		public string RelatedRole { get; set; }
		public string ThisRole { get; set; }
		public bool ClassDefinitionsOnly { get; set; }
		public bool IsSchemaQuery { get; set; }

		public override string QueryString
		{
			get
			{
				if (text != null) return text;
				var sb = new StringBuilder("associators of {").Append(SourceObject).Append('}');
				var where = new StringBuilder();
				Clause(where, "ResultClass", RelatedClass);
				Clause(where, "AssocClass", RelationshipClass);
				Clause(where, "RequiredQualifier", RelatedQualifier);
				Clause(where, "RequiredAssocQualifier", RelationshipQualifier);
				Clause(where, "ResultRole", RelatedRole);
				Clause(where, "Role", ThisRole);
				if (ClassDefinitionsOnly) where.Append(" ClassDefsOnly");
				if (IsSchemaQuery) where.Append(" SchemaOnly");
				if (where.Length > 0) sb.Append(" where").Append(where);
				return sb.ToString();
			}
			set => text = value;
		}

		internal static void Clause(StringBuilder sb, string name, string value)
		{
			if (!string.IsNullOrEmpty(value)) sb.Append(' ').Append(name).Append(" = ").Append(value);
		}

		public override object Clone()
		{
			var copy = new RelatedObjectQuery(SourceObject, RelatedClass, RelationshipClass, RelatedQualifier, RelationshipQualifier,
				RelatedRole, ThisRole, ClassDefinitionsOnly) { IsSchemaQuery = IsSchemaQuery };
			copy.text = text;
			return copy;
		}
	}

	public class RelationshipQuery : WqlObjectQuery
	{
		private string text;

		public RelationshipQuery()
		{
		}

		public RelationshipQuery(string queryOrSourceObject)
		{
			if (queryOrSourceObject != null && queryOrSourceObject.TrimStart().StartsWith("references", StringComparison.OrdinalIgnoreCase))
				text = queryOrSourceObject;
			else
				SourceObject = queryOrSourceObject;
		}

		public RelationshipQuery(string sourceObject, string relationshipClass)
			: this(sourceObject, relationshipClass, null, null, false)
		{
		}

		public RelationshipQuery(string sourceObject, string relationshipClass, string relationshipQualifier, string thisRole, bool classDefinitionsOnly)
		{
			SourceObject = sourceObject;
			RelationshipClass = relationshipClass;
			RelationshipQualifier = relationshipQualifier;
			ThisRole = thisRole;
			ClassDefinitionsOnly = classDefinitionsOnly;
		}

		public RelationshipQuery(bool isSchemaQuery, string sourceObject, string relationshipClass, string relationshipQualifier, string thisRole)
			: this(sourceObject, relationshipClass, relationshipQualifier, thisRole, false)
		{
			IsSchemaQuery = isSchemaQuery;
		}

		public string SourceObject { get; set; }
		public string RelationshipClass { get; set; }
		public string RelationshipQualifier { get; set; }
		public string ThisRole { get; set; }
		public bool ClassDefinitionsOnly { get; set; }
		public bool IsSchemaQuery { get; set; }

		public override string QueryString
		{
			get
			{
				if (text != null) return text;
				var sb = new StringBuilder("references of {").Append(SourceObject).Append('}');
				var where = new StringBuilder();
				RelatedObjectQuery.Clause(where, "ResultClass", RelationshipClass);
				RelatedObjectQuery.Clause(where, "RequiredQualifier", RelationshipQualifier);
				RelatedObjectQuery.Clause(where, "Role", ThisRole);
				if (ClassDefinitionsOnly) where.Append(" ClassDefsOnly");
				if (IsSchemaQuery) where.Append(" SchemaOnly");
				if (where.Length > 0) sb.Append(" where").Append(where);
				return sb.ToString();
			}
			set => text = value;
		}

		public override object Clone()
		{
			var copy = new RelationshipQuery(SourceObject, RelationshipClass, RelationshipQualifier, ThisRole, ClassDefinitionsOnly) { IsSchemaQuery = IsSchemaQuery };
			copy.text = text;
			return copy;
		}
	}

	public class WqlEventQuery : EventQuery
	{
		private string text;
		private StringCollection groupByPropertyList = new StringCollection();

		public WqlEventQuery()
		{
		}

		public WqlEventQuery(string queryOrEventClassName)
		{
			if (queryOrEventClassName != null && queryOrEventClassName.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase))
				text = queryOrEventClassName;
			else
				EventClassName = queryOrEventClassName;
		}

		public WqlEventQuery(string eventClassName, string condition) : this(eventClassName, TimeSpan.Zero, condition)
		{
		}

		public WqlEventQuery(string eventClassName, TimeSpan withinInterval) : this(eventClassName, withinInterval, null)
		{
		}

		public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
			: this(eventClassName, withinInterval, condition, TimeSpan.Zero, null, null)
		{
		}

		public WqlEventQuery(string eventClassName, string condition, TimeSpan groupWithinInterval)
			: this(eventClassName, TimeSpan.Zero, condition, groupWithinInterval, null, null)
		{
		}

		public WqlEventQuery(string eventClassName, string condition, TimeSpan groupWithinInterval, string[] groupByPropertyList)
			: this(eventClassName, TimeSpan.Zero, condition, groupWithinInterval, groupByPropertyList, null)
		{
		}

		public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition, TimeSpan groupWithinInterval,
			string[] groupByPropertyList, string havingCondition)
		{
			EventClassName = eventClassName;
			WithinInterval = withinInterval;
			Condition = condition;
			GroupWithinInterval = groupWithinInterval;
			if (groupByPropertyList != null) this.groupByPropertyList.AddRange(groupByPropertyList);
			HavingCondition = havingCondition;
		}

		public string EventClassName { get; set; }
		public string Condition { get; set; }
		public TimeSpan WithinInterval { get; set; }
		public TimeSpan GroupWithinInterval { get; set; }
		public string HavingCondition { get; set; }

		public StringCollection GroupByPropertyList
		{
			get => groupByPropertyList;
			set => groupByPropertyList = value ?? new StringCollection();
		}

		public override string QueryLanguage => "WQL";

		public override string QueryString
		{
			get
			{
				if (text != null) return text;
				var sb = new StringBuilder("select * from ").Append(EventClassName);
				if (WithinInterval != TimeSpan.Zero)
					sb.Append(" within ").Append(WithinInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture));
				if (!string.IsNullOrEmpty(Condition)) sb.Append(" where ").Append(Condition);
				if (GroupWithinInterval != TimeSpan.Zero)
				{
					sb.Append(" group within ").Append(GroupWithinInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture));
					if (groupByPropertyList.Count > 0)
					{
						var names = new string[groupByPropertyList.Count];
						groupByPropertyList.CopyTo(names, 0);
						sb.Append(" by ").Append(string.Join(",", names));
					}
					if (!string.IsNullOrEmpty(HavingCondition)) sb.Append(" having ").Append(HavingCondition);
				}
				return sb.ToString();
			}
			set => text = value;
		}

		public override object Clone()
		{
			var names = new string[groupByPropertyList.Count];
			groupByPropertyList.CopyTo(names, 0);
			var copy = new WqlEventQuery(EventClassName, WithinInterval, Condition, GroupWithinInterval, names, HavingCondition);
			copy.text = text;
			return copy;
		}
	}
}
