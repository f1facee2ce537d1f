using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Syvetix.EFP;

namespace Syvetix.Common
{
    /// <summary>
    /// The engine that runs an e-file spec on one filing's data. A spec is an XML file whose root names the creator it
    /// is written for (attribute Creator, a creator's CreatorType) and the filing it makes (Jurisdiction and Type, as
    /// the filing catalogue names them; Name for people). The root's elements run in order:
    /// <list type="bullet">
    /// <item><c>&lt;Loop Method="cfg.ForEachX(...)"&gt;</c> runs its elements once for each row a [LoopingMethod] returns,
    /// the row pushed on <see cref="dataStack"/>; loops nest, and an inner loop sees the rows of the outer ones.</item>
    /// <item><c>&lt;If Condition="cfg.X(...)"&gt;</c> runs its elements when a [ConditionalMethod] returns true.</item>
    /// <item><c>&lt;Set Name="N" Value="..."/&gt;</c> keeps a value as the variable N. <c>cfg.Get(N)</c> looks in the
    /// variables first, then in the rows on the stack from the top down, and gives null when no one holds N.</item>
    /// <item><c>&lt;Call Value="..."/&gt;</c> evaluates an expression for what it does (a setter, a total, a check).</item>
    /// <item>Any other element is the creator's (a record, a field), run by <see cref="ExecuteElement"/>.</item>
    /// </list>
    /// Expressions are the attributes Method, Condition, Value and Apply. <c>cfg.Member(arguments)</c> calls a public
    /// method of the creator, <c>cfg.Member</c> reads a property. An argument is <c>Name=expression</c>, bound to the
    /// parameter of that name, or an expression alone, bound to the next parameter not named; a parameter left out
    /// takes its default. A "quoted" text (a quote written "") or a bare word (up to the next comma or bracket) is text,
    /// converted to the parameter's type (number, date, bool, or an enum member such as Federal_Wages); a bare word
    /// given to an object parameter is a bool or a number when it reads as one. <c>@TAG@</c> is the element's current
    /// value: in Apply, what Value gave (Apply's result takes its place); inside quoted text, that value as text.
    /// The whole spec is parsed before anything runs: an unknown member, parameter or element, a missing argument or a
    /// literal of the wrong type is an <see cref="EFPErrorType.ParsingError"/> naming its line and position, and nothing
    /// runs. An exception while running stops the run with an <see cref="EFPErrorType.Exception"/> error naming the line
    /// and position of the element or expression. The spec's own checks (ValidateRegEx, ValidateTotal, ...) add errors
    /// and let the run go on.
    /// </summary>
    public abstract class XmlExecutor
    {
        /// <summary>A member a spec may call, with its description for the spec editor.</summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
        public class MethodAttribute : Attribute
        {
            public MethodAttribute(string description) { Description = description; }
            public string Description { get; private set; }
        }

        /// <summary>A member whose value is written into the file's text.</summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
        public class TextMethodAttribute : Attribute
        {
        }

        /// <summary>A member that returns bool, the only kind an If's Condition may call.</summary>
        [AttributeUsage(AttributeTargets.Method)]
        public class ConditionalMethodAttribute : Attribute
        {
            public ConditionalMethodAttribute(string description) { Description = description; }
            public string Description { get; private set; }
        }

        /// <summary>The jurisdiction (e.g. "US", "US-IN") whose specs a member is for.</summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
        public class JurisdictionAttribute : Attribute
        {
            public JurisdictionAttribute(string jurisdiction) { Jurisdiction = jurisdiction; }
            public string Jurisdiction { get; private set; }
        }

        /// <summary>The filing type (e.g. "1099-MISC", "W-2G") whose specs a member is for.</summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
        public class AtlasTypeAttribute : Attribute
        {
            public AtlasTypeAttribute(string atlasType) { AtlasType = atlasType; }
            public string AtlasType { get; private set; }
        }

        /// <summary>A member a Loop may call: it returns the rows the loop pushes on the data stack, one at a time.</summary>
        [AttributeUsage(AttributeTargets.Method)]
        public class LoopingMethod : Attribute
        {
            /// <summary>Which fields the rows of a loop hold, for the spec editor.</summary>
            public enum AvailableFieldType
            {
                Submitter, StateSubmitter, CanadaSubmitter, LocalSubmitter, Company, Canada, Company940StateCreditReduction,
                Company940ScheduleR, StateCompany, LocalCompany, Employee, StateEmployee, LocalEmployee, LocalOtherEmployee,
                LiabilityPaymentHistory, Vendor, Filing1099Misc, Filing1099Div, Filing1099Int, Filing1099Oid, Filing1099Patr,
                Filing1099B, Filing1099R, Filing1099S, Filing1099C, Filing1099K, Filing1098, Filing1098C, Filing1098E,
                Filing1098T, FilingW2G, Filing1042S, RecipientT4, RecipientT4A, RecipientT5, Worksite
            }

            public LoopingMethod(string description) { Description = description; }
            public LoopingMethod(string description, AvailableFieldType fields) : this(description) { Fields = fields; }
            public string Description { get; private set; }
            public AvailableFieldType? Fields { get; private set; }
        }

        /// <summary>The filing's data, set for the run.</summary>
        protected IDataProvider dataProvider;

        /// <summary>The rows of the loops being run, the innermost on top.</summary>
        protected Stack<Dictionary<string, object>> dataStack = new Stack<Dictionary<string, object>>();

        readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        readonly Dictionary<XAttribute, Expression> expressions = new Dictionary<XAttribute, Expression>();
        static readonly string[] expressionAttributes = { "Method", "Condition", "Value", "Apply" };
        object tag;
        XObject current;

        /// <summary>The errors and warnings of the last run.</summary>
        public List<EFPError> Errors { get; } = new List<EFPError>();

        /// <summary>The name Get looked up last (the field a check is about).</summary>
        public string LastGetValue { get; private set; }

        /// <summary>True for the elements the creator runs in <see cref="ExecuteElement"/>.</summary>
        protected abstract bool Handles(string element);

        /// <summary>Runs one of the creator's elements.</summary>
        protected abstract void ExecuteElement(XElement element);

        /// <summary>
        /// Parses the spec, then runs it on the data. False, with the reason in Errors, when the spec is not for
        /// creatorType, does not parse, or its run stopped on an exception.
        /// </summary>
        protected bool Run(byte[] spec, IDataProvider provider, string creatorType)
        {
            Errors.Clear();
            variables.Clear();
            dataStack.Clear();
            expressions.Clear();
            dataProvider = provider;
            XElement root;
            try
            {
                root = XDocument.Load(new MemoryStream(spec), LoadOptions.SetLineInfo).Root;
            }
            catch (XmlException x)
            {
                Errors.Add(new EFPError(x.Message, EFPErrorType.ParsingError));
                return false;
            }
            if ((string)root.Attribute("Creator") != creatorType)
                return Fail(root, EFPErrorType.ParsingError, "the spec is for creator '" + (string)root.Attribute("Creator") + "', not '" + creatorType + "'");
            foreach (XElement element in root.Descendants())
                Parse(element);
            if (Errors.Count > 0)
                return false;
            try
            {
                ExecuteChildren(root);
                return true;
            }
            catch (Exception x)
            {
                if (x is SpecException)
                    Errors.Add(new EFPError("Spec " + x.Message, EFPErrorType.Exception));
                else
                    Fail(current, EFPErrorType.Exception, (x is TargetInvocationException ? x.InnerException : x).Message);
                return false;
            }
        }

        /// <summary>Runs the elements inside element, in order.</summary>
        protected void ExecuteChildren(XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                current = child;
                switch (child.Name.LocalName)
                {
                    case "Loop":
                        foreach (var row in ((IEnumerable<Dictionary<string, object>>)Evaluate(child.Attribute("Method"))).ToList())
                        {
                            dataStack.Push(row);
                            ExecuteChildren(child);
                            dataStack.Pop();
                        }
                        break;
                    case "If":
                        if ((bool)Evaluate(child.Attribute("Condition")))
                            ExecuteChildren(child);
                        break;
                    case "Set":
                        variables[(string)child.Attribute("Name")] = Value(child);
                        break;
                    case "Call":
                        Value(child);
                        break;
                    default:
                        ExecuteElement(child);
                        break;
                }
            }
        }

        /// <summary>The element's value: its Value expression, then its Apply expression with that value as @TAG@.</summary>
        protected object Value(XElement element)
        {
            object value = Evaluate(element.Attribute("Value"));
            if (element.Attribute("Apply") == null)
                return value;
            tag = value;
            return Evaluate(element.Attribute("Apply"));
        }

        /// <summary>"line L, position P" of a node of the spec, and offset characters into an attribute's value.</summary>
        static string Where(XObject node, int offset = 0)
        {
            var line = (IXmlLineInfo)node;
            int position = line.LinePosition + (node is XAttribute ? ((XAttribute)node).Name.LocalName.Length + 2 + offset : 0);
            return string.Format("line {0}, position {1}", line.LineNumber, position);
        }

        bool Fail(XObject node, EFPErrorType type, string message)
        {
            Errors.Add(new EFPError(string.Format("Spec {0}: {1}", Where(node), message), type));
            return false;
        }

        #region Expressions

        /// <summary>A literal, @TAG@, or a member of the creator with one expression (or null: the default) per parameter.</summary>
        class Expression
        {
            public int Offset;
            public string Text;
            public bool Quoted, Tag;
            public MemberInfo Member;
            public Expression[] Arguments;
            public ParameterInfo[] Parameters;
        }

        class SpecException : Exception
        {
            public SpecException(string message) : base(message) { }
        }

        void Parse(XElement element)
        {
            string name = element.Name.LocalName;
            if (!new[] { "Loop", "If", "Set", "Call" }.Contains(name) && !Handles(name))
            {
                Fail(element, EFPErrorType.ParsingError, "unknown element " + name);
                return;
            }
            foreach (XAttribute attribute in element.Attributes().Where(a => expressionAttributes.Contains(a.Name.LocalName)))
            {
                try
                {
                    string text = attribute.Value;
                    int i = 0;
                    Expression expression = ParseExpression(text, ref i, attribute);
                    SkipSpaces(text, ref i);
                    if (i < text.Length)
                        throw new SpecException(Where(attribute, i) + ": unexpected '" + text.Substring(i) + "'");
                    if (name == "Loop" && attribute.Name == "Method" && !Marked<LoopingMethod>(expression))
                        throw new SpecException(Where(attribute) + ": a Loop's Method must call a looping method");
                    if (name == "If" && attribute.Name == "Condition" && !Marked<ConditionalMethodAttribute>(expression))
                        throw new SpecException(Where(attribute) + ": an If's Condition must call a conditional method");
                    expressions[attribute] = expression;
                }
                catch (SpecException x)
                {
                    Errors.Add(new EFPError("Spec " + x.Message, EFPErrorType.ParsingError));
                }
            }
        }

        static bool Marked<T>(Expression expression) where T : Attribute
        {
            return expression.Member != null && expression.Member.GetCustomAttributes(typeof(T), true).Length > 0;
        }

        static void SkipSpaces(string text, ref int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
                i++;
        }

        Expression ParseExpression(string text, ref int i, XAttribute attribute)
        {
            SkipSpaces(text, ref i);
            var expression = new Expression { Offset = i };
            if (i < text.Length && text[i] == '"')
            {
                expression.Quoted = true;
                var quoted = new System.Text.StringBuilder();
                for (i++; ; i++)
                {
                    if (i >= text.Length)
                        throw new SpecException(Where(attribute, expression.Offset) + ": a quote is not closed");
                    if (text[i] == '"' && (i + 1 >= text.Length || text[i + 1] != '"'))
                        break;
                    if (text[i] == '"')
                        i++;
                    quoted.Append(text[i]);
                }
                i++;
                expression.Text = quoted.ToString();
            }
            else if (string.CompareOrdinal(text, i, "@TAG@", 0, 5) == 0)
            {
                expression.Tag = true;
                i += 5;
            }
            else if (string.CompareOrdinal(text, i, "cfg.", 0, 4) == 0)
            {
                i += 4;
                string name = Identifier(text, ref i);
                SkipSpaces(text, ref i);
                var named = new List<KeyValuePair<string, Expression>>();
                bool call = i < text.Length && text[i] == '(';
                if (call)
                {
                    for (i++; ; )
                    {
                        SkipSpaces(text, ref i);
                        if (i < text.Length && text[i] == ')' && named.Count == 0)
                            break;
                        int start = i;
                        string parameter = Identifier(text, ref i);
                        SkipSpaces(text, ref i);
                        if (parameter.Length == 0 || i >= text.Length || text[i] != '=')
                        {
                            parameter = null;
                            i = start;
                        }
                        else
                            i++;
                        named.Add(new KeyValuePair<string, Expression>(parameter, ParseExpression(text, ref i, attribute)));
                        SkipSpaces(text, ref i);
                        if (i < text.Length && text[i] == ',')
                            i++;
                        else if (i < text.Length && text[i] == ')')
                            break;
                        else
                            throw new SpecException(Where(attribute, i) + ": ',' or ')' expected");
                    }
                    i++;
                }
                Bind(expression, name, call, named, attribute);
            }
            else
            {
                int start = i;
                while (i < text.Length && ",()".IndexOf(text[i]) < 0)
                    i++;
                expression.Text = text.Substring(start, i - start).Trim();
                if (expression.Text.Length == 0)
                    throw new SpecException(Where(attribute, start) + ": a value is missing");
            }
            return expression;
        }

        static string Identifier(string text, ref int i)
        {
            int start = i;
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                i++;
            return text.Substring(start, i - start);
        }

        /// <summary>Finds the creator's member and binds the arguments to its parameters.</summary>
        void Bind(Expression expression, string name, bool call, List<KeyValuePair<string, Expression>> arguments, XAttribute attribute)
        {
            string where = Where(attribute, expression.Offset);
            MemberInfo[] members = GetType().GetMember(name, BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo property = members.OfType<PropertyInfo>().FirstOrDefault();
            if (!call && property != null)
            {
                expression.Member = property;
                return;
            }
            MethodInfo method = members.OfType<MethodInfo>().FirstOrDefault();
            if (method == null)
                throw new SpecException(where + ": unknown function cfg." + name);
            expression.Member = method;
            expression.Parameters = method.GetParameters();
            expression.Arguments = new Expression[expression.Parameters.Length];
            var bound = new bool[expression.Parameters.Length];
            foreach (var argument in arguments)
            {
                int index = argument.Key != null
                    ? Array.FindIndex(expression.Parameters, p => string.Equals(p.Name, argument.Key, StringComparison.OrdinalIgnoreCase))
                    : Array.FindIndex(bound, b => !b);
                if (index < 0)
                    throw new SpecException(where + ": cfg." + name + (argument.Key != null ? " has no parameter " + argument.Key : " takes " + bound.Length + " arguments"));
                bound[index] = true;
                expression.Arguments[index] = argument.Value;
                ParameterInfo parameter = expression.Parameters[index];
                if (argument.Value.Text != null && parameter.ParameterType != typeof(object) && !argument.Value.Text.Contains("@TAG@"))
                {
                    try
                    {
                        ConvertTo(argument.Value.Text, parameter.ParameterType);
                    }
                    catch (Exception x)
                    {
                        throw new SpecException(Where(attribute, argument.Value.Offset) + ": '" + argument.Value.Text + "' is not a " + parameter.ParameterType.Name + " for " + parameter.Name + " (" + x.Message + ")");
                    }
                }
            }
            int missing = Array.FindIndex(expression.Parameters, p => !bound[p.Position] && !p.IsOptional);
            if (missing >= 0)
                throw new SpecException(where + ": cfg." + name + " needs " + expression.Parameters[missing].Name);
        }

        object Evaluate(XAttribute attribute)
        {
            return attribute == null ? null : Evaluate(expressions[attribute], attribute);
        }

        object Evaluate(Expression expression, XAttribute attribute)
        {
            if (expression.Tag)
                return tag;
            if (expression.Text != null)
                return expression.Quoted ? expression.Text.Replace("@TAG@", Convert.ToString(tag, CultureInfo.InvariantCulture)) : expression.Text;
            current = attribute;
            if (expression.Member is PropertyInfo)
                return ((PropertyInfo)expression.Member).GetValue(this, null);
            var values = new object[expression.Parameters.Length];
            for (int p = 0; p < values.Length; p++)
            {
                Expression argument = expression.Arguments[p];
                ParameterInfo parameter = expression.Parameters[p];
                if (argument == null)
                    values[p] = parameter.DefaultValue;
                else if (parameter.ParameterType == typeof(object) && argument.Text != null && !argument.Quoted)
                    values[p] = Typed(argument.Text);
                else
                {
                    object value = Evaluate(argument, attribute);
                    try
                    {
                        values[p] = ConvertTo(value, parameter.ParameterType);
                    }
                    catch (Exception x)
                    {
                        throw new SpecException(Where(attribute, argument.Offset) + ": '" + value + "' is not a " + parameter.ParameterType.Name + " for " + parameter.Name + " (" + x.Message + ")");
                    }
                }
            }
            current = attribute;
            try
            {
                return ((MethodInfo)expression.Member).Invoke(this, values);
            }
            catch (TargetInvocationException x)
            {
                throw new SpecException(Where(attribute, expression.Offset) + ": cfg." + expression.Member.Name + " failed: " + x.InnerException.Message);
            }
        }

        /// <summary>A bare word as the value it reads as: a bool, a whole number, a decimal, or else the text.</summary>
        static object Typed(string word)
        {
            bool flag;
            int whole;
            decimal number;
            if (bool.TryParse(word, out flag))
                return flag;
            if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                return whole;
            if (decimal.TryParse(word, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return number;
            return word;
        }

        static object ConvertTo(object value, Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is string && ((string)value).Length == 0 && plain != typeof(string))
                return type == plain && type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (plain.IsEnum)
                return Enum.Parse(plain, Convert.ToString(value, CultureInfo.InvariantCulture), true);
            return Convert.ChangeType(value, plain, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Members for specs and creators

        /// <summary>
        /// The value of a variable, or else of the column of that name in the rows on the data stack from the top
        /// down; null when no one holds it.
        /// </summary>
        public virtual object Get(string value)
        {
            LastGetValue = value;
            return Find(value);
        }

        /// <summary>As Get, as text (null when absent), without changing LastGetValue.</summary>
        public string GetString(string column)
        {
            object value = Find(column);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        object Find(string name)
        {
            object value;
            if (variables.TryGetValue(name, out value))
                return value;
            foreach (var row in dataStack)
                if (row.TryGetValue(name, out value))
                    return value;
            return null;
        }

        /// <summary>The end of the reporting period: the ReportingDate of the company on the stack, or else the submitter's.</summary>
        [Method("Gets the end of the reporting period (the ReportingDate of the current company, or of the submitter).")]
        public DateTime GetReportingDate()
        {
            object date = Find("ReportingDate") ?? dataProvider.Submitter.Concat(dataProvider.Companies)
                .Select(c => c.ContainsKey("ReportingDate") ? c["ReportingDate"] : null).FirstOrDefault(d => d != null);
            if (date == null)
                throw new InvalidOperationException("The data has no ReportingDate.");
            return Convert.ToDateTime(date, CultureInfo.InvariantCulture);
        }

        /// <summary>The name of the company on the stack (its ID when it has none).</summary>
        public string GetFriendlyCompanyName()
        {
            return GetString("CompanyName") ?? GetString("CompanyID");
        }

        /// <summary>The ID of the employee on the stack, or else of the vendor.</summary>
        public string GetEmployeeOrVendorID()
        {
            return GetString("EmployeeID") ?? GetString("VendorID");
        }

        /// <summary>The name of the vendor or employee on the stack, or else of the company.</summary>
        public string GetFriendlyEmployeeOrCompany()
        {
            string name = GetString("VendorName") ?? string.Join(" ", new[] { GetString("FirstName"), GetString("LastName") }.Where(n => !string.IsNullOrEmpty(n)));
            return name.Length > 0 ? name : GetFriendlyCompanyName();
        }

        [Method("Removes each of the Characters from the value.")]
        public string StripCharacters(string Characters, string value)
        {
            return value == null ? null : new string(value.Where(c => Characters.IndexOf(c) < 0).ToArray());
        }

        [Method("Removes the characters that are not ASCII from the value.")]
        public string RemoveNonASCII(string value)
        {
            return value == null ? null : new string(value.Where(c => c < 128).ToArray());
        }

        [Method("Formats a name: LastNameOnly keeps the part before a comma, or else the last word.")]
        public string FormatName(string value, NameFormat Format)
        {
            if (value == null || Format != NameFormat.LastNameOnly)
                return value;
            value = value.Trim();
            return value.Contains(",") ? value.Substring(0, value.IndexOf(',')).Trim() : value.Substring(value.LastIndexOf(' ') + 1);
        }

        #endregion
    }

    public enum NameFormat { AsIs, LastNameOnly }

    public enum SsnFormat { NineDigits, Dashed }

    public enum EinFormat { NineDigits, Dashed }

    public enum PhoneFormat { TenDigits, Dashed }

    /// <summary>A check's severity, member for member EFPErrorSeverity's.</summary>
    public enum Severity { Error, Warning, Log }

    /// <summary>Whether a running total is the current company's or the whole file's.</summary>
    public enum TotalClassification { PerCompany, Overall }
}
