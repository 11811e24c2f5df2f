// Stand-in EF6 provider for PostgreSQL over Npgsql: turns EF command trees into PostgreSQL SQL with parameters.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace NpgsqlEF6
{
    // The value shape of an expression: a leaf is one SQL expression; a structured value (row, entity,
    // rows of rows from joins) is an ordered list of named sub-shapes. Flattening a shape gives select columns.
    sealed class Shape
    {
        public readonly string Sql;
        public readonly bool Pred; // a boolean predicate: selected as CASE WHEN .. THEN TRUE ELSE FALSE END
        public readonly List<KeyValuePair<string, Shape>> Props;

        public Shape(string sql, bool pred) { Sql = sql; Pred = pred; }
        public Shape(List<KeyValuePair<string, Shape>> props) { Props = props; }

        public bool IsLeaf { get { return Props == null; } }

        public Shape this[string name]
        {
            get
            {
                if (IsLeaf) throw new InvalidOperationException("NpgsqlEF6: member '" + name + "' of a scalar value.");
                foreach (var p in Props) if (p.Key == name) return p.Value;
                throw new InvalidOperationException("NpgsqlEF6: no member '" + name + "' in a row.");
            }
        }

        public IEnumerable<Shape> Leaves()
        {
            if (IsLeaf) { yield return this; yield break; }
            foreach (var p in Props) foreach (var l in p.Value.Leaves()) yield return l;
        }
    }

    // One SELECT statement being built. Proj is the output in terms of the FROM aliases.
    sealed class Sel
    {
        public string From;
        public bool IsJoin;
        public Shape Proj;
        public bool Projected; // the select list holds more than plain column references (or grouping/distinct)
        public bool Distinct;
        public readonly List<string> Where = new List<string>();
        public string GroupBy, OrderBy, Limit, Offset;
        public bool WithTies;

        public bool PureFrom
        {
            get { return From != null && !Projected && !Distinct && Where.Count == 0 && GroupBy == null && OrderBy == null && Limit == null && Offset == null; }
        }
    }

    public sealed class NpgsqlSqlGenerator
    {
        public readonly List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
        readonly List<KeyValuePair<string, Shape>> scope = new List<KeyValuePair<string, Shape>>();
        readonly HashSet<string> aliases = new HashSet<string>();
        bool constantsAsParameters;
        static readonly Regex ColumnRef = new Regex("^\"[^\"]+\"(\\.\"[^\"]+\")?$");
        static readonly Regex IntLiteral = new Regex("^\\(?-?[0-9]+\\)?$");

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null) { Shape s; return Render(Rel(query.Query), null, out s); }
            constantsAsParameters = true; // in insert/update/delete trees the constants are the user's values
            var insert = tree as DbInsertCommandTree;
            if (insert != null) return Insert(insert);
            var update = tree as DbUpdateCommandTree;
            if (update != null) return Update(update);
            var delete = tree as DbDeleteCommandTree;
            if (delete != null) return Delete(delete);
            var function = tree as DbFunctionCommandTree;
            if (function != null) return FunctionCall(function);
            throw new NotSupportedException("NpgsqlEF6: command tree " + tree.GetType().Name + " is not supported.");
        }

        // ---------------------------------------------------------------- helpers

        internal static string Q(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        string NewAlias(string hint)
        {
            var baseName = string.IsNullOrEmpty(hint) ? "t" : hint;
            if (baseName.Length > 40) baseName = baseName.Substring(0, 40);
            var name = baseName;
            for (var i = 1; !aliases.Add(name); i++) name = baseName + "_" + i;
            return name;
        }

        void Push(string name, Shape shape) { scope.Add(new KeyValuePair<string, Shape>(name, shape)); }
        void Pop(int n) { scope.RemoveRange(scope.Count - n, n); }

        Shape Lookup(string name)
        {
            for (var i = scope.Count - 1; i >= 0; i--) if (scope[i].Key == name) return scope[i].Value;
            throw new InvalidOperationException("NpgsqlEF6: unknown variable '" + name + "'.");
        }

        static string SchemaOf(string schema)
        {
            return string.IsNullOrEmpty(schema) || schema == "dbo" ? "public" : schema;
        }

        static string TableSql(EntitySetBase set)
        {
            if (!string.IsNullOrEmpty(set.DefiningQuery)) return "(" + set.DefiningQuery + ")";
            return Q(SchemaOf(set.Schema)) + "." + Q(string.IsNullOrEmpty(set.Table) ? set.Name : set.Table);
        }

        static IList<EdmProperty> ColumnsOf(EdmType type)
        {
            var entity = type as EntityType;
            if (entity != null) return entity.Properties;
            var row = type as RowType;
            if (row != null) return row.Properties;
            var complex = type as ComplexType;
            if (complex != null) return complex.Properties;
            throw new NotSupportedException("NpgsqlEF6: type " + type + " is not a row.");
        }

        static EdmType ElementType(TypeUsage collection)
        {
            return ((CollectionType)collection.EdmType).TypeUsage.EdmType;
        }

        static bool IsPrimitive(TypeUsage t) { return t.EdmType is PrimitiveType || t.EdmType is EnumType; }

        static PrimitiveTypeKind KindOf(TypeUsage t)
        {
            var e = t.EdmType as EnumType;
            var p = e != null ? e.UnderlyingType : t.EdmType as PrimitiveType;
            if (p == null) throw new NotSupportedException("NpgsqlEF6: " + t + " is not a primitive type.");
            return p.PrimitiveTypeKind;
        }

        // PostgreSQL type name for CAST and typed NULLs.
        internal static string StoreTypeName(TypeUsage t)
        {
            var p = t.EdmType as PrimitiveType;
            if (p != null && p.NamespaceName != "Edm") return p.Name;
            switch (KindOf(t))
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.Guid: return "uuid";
                default: throw new NotSupportedException("NpgsqlEF6: no PostgreSQL type for " + t + ".");
            }
        }

        static bool IsIntegerKind(PrimitiveTypeKind k)
        {
            return k == PrimitiveTypeKind.Byte || k == PrimitiveTypeKind.SByte || k == PrimitiveTypeKind.Int16
                || k == PrimitiveTypeKind.Int32 || k == PrimitiveTypeKind.Int64;
        }

        static string Cast(string sql, TypeUsage t) { return "CAST(" + sql + " AS " + StoreTypeName(t) + ")"; }

        string AddParameter(object value, TypeUsage type)
        {
            var name = "c__" + Parameters.Count.ToString(CultureInfo.InvariantCulture);
            Parameters.Add(NpgsqlServices.CreateParameter(name, type, value));
            return "@" + name;
        }

        static string Literal(string s) { return "'" + s.Replace("'", "''") + "'"; }

        // ---------------------------------------------------------------- statements

        string Render(Sel s, string alias, out Shape outShape)
        {
            var items = new List<string>();
            outShape = Flatten(s.Proj, "C", items, new HashSet<string>(), alias);
            var sb = new StringBuilder("SELECT ");
            if (s.Distinct) sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", items));
            if (s.From != null) sb.Append(" FROM ").Append(s.From);
            if (s.Where.Count > 0) sb.Append(" WHERE ").Append(string.Join(" AND ", s.Where));
            if (s.GroupBy != null) sb.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.OrderBy != null) sb.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Offset != null) sb.Append(" OFFSET ").Append(s.Offset);
            if (s.Limit != null)
                sb.Append(s.WithTies ? " FETCH FIRST (" + s.Limit + ") ROWS WITH TIES" : " LIMIT " + s.Limit);
            return sb.ToString();
        }

        static Shape Flatten(Shape shape, string name, List<string> items, HashSet<string> used, string alias)
        {
            if (shape.IsLeaf)
            {
                if (name.Length > 50) name = name.Substring(0, 50); // PostgreSQL keeps 63 bytes of a name
                var col = name;
                for (var i = 1; !used.Add(col); i++) col = name + i.ToString(CultureInfo.InvariantCulture);
                var sql = shape.Pred ? "CASE WHEN " + shape.Sql + " THEN TRUE ELSE FALSE END" : shape.Sql;
                items.Add(sql + " AS " + Q(col));
                return new Shape(alias == null ? Q(col) : Q(alias) + "." + Q(col), false);
            }
            return new Shape(shape.Props.Select(p => new KeyValuePair<string, Shape>(p.Key, Flatten(p.Value, p.Key, items, used, alias))).ToList());
        }

        Sel Wrap(Sel s)
        {
            var alias = NewAlias("t");
            Shape shape;
            var sql = Render(s, alias, out shape);
            return new Sel { From = "(" + sql + ") AS " + Q(alias), Proj = shape };
        }

        Sel Input(DbExpressionBinding binding, Func<Sel, bool> canMerge)
        {
            var s = Rel(binding.Expression);
            if (!canMerge(s)) s = Wrap(s);
            Push(binding.VariableName, s.Proj);
            return s;
        }

        static bool Plain(Shape shape) { return shape.Leaves().All(l => ColumnRef.IsMatch(l.Sql)); }

        // A FROM item for joins: a plain table or join is used as it is, anything else becomes a subquery.
        string FromItem(Sel s, bool right, out Shape shape)
        {
            if (!s.PureFrom) s = Wrap(s);
            shape = s.Proj;
            return right && s.IsJoin ? "(" + s.From + ")" : s.From;
        }

        static Shape EntityShape(EdmType type, string alias)
        {
            return new Shape(ColumnsOf(type).Select(p => new KeyValuePair<string, Shape>(p.Name,
                new Shape(alias == null ? Q(p.Name) : Q(alias) + "." + Q(p.Name), false))).ToList());
        }

        static Shape Row(EdmType type, IList<Shape> values)
        {
            var props = ColumnsOf(type);
            return new Shape(props.Select((p, i) => new KeyValuePair<string, Shape>(p.Name, values[i])).ToList());
        }

        Sel Rel(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    {
                        var set = ((DbScanExpression)e).Target;
                        var alias = NewAlias(set.Name);
                        return new Sel { From = TableSql(set) + " AS " + Q(alias), Proj = EntityShape(set.ElementType, alias) };
                    }
                case DbExpressionKind.Filter:
                    {
                        var f = (DbFilterExpression)e;
                        var s = Input(f.Input, x => !x.Projected && x.Limit == null && x.Offset == null);
                        s.Where.Add(Sql(f.Predicate));
                        Pop(1);
                        return s;
                    }
                case DbExpressionKind.Project:
                    {
                        var p = (DbProjectExpression)e;
                        var s = Input(p.Input, x => !x.Projected);
                        s.Proj = ShapeOf(p.Projection);
                        s.Projected = !Plain(s.Proj);
                        Pop(1);
                        return s;
                    }
                case DbExpressionKind.Sort:
                    {
                        var o = (DbSortExpression)e;
                        var s = Input(o.Input, x => !x.Projected && x.Limit == null && x.Offset == null);
                        s.OrderBy = OrderBy(o.SortOrder);
                        Pop(1);
                        return s;
                    }
                case DbExpressionKind.Skip:
                    {
                        var k = (DbSkipExpression)e;
                        var s = Input(k.Input, x => !x.Projected && x.Limit == null && x.Offset == null);
                        s.OrderBy = OrderBy(k.SortOrder);
                        Pop(1);
                        s.Offset = Sql(k.Count);
                        return s;
                    }
                case DbExpressionKind.Limit:
                    {
                        var l = (DbLimitExpression)e;
                        var s = Rel(l.Argument);
                        if (s.Limit != null || (l.WithTies && s.OrderBy == null)) s = Wrap(s);
                        s.Limit = Sql(l.Limit);
                        s.WithTies = l.WithTies && s.OrderBy != null;
                        return s;
                    }
                case DbExpressionKind.Distinct:
                    {
                        var s = Rel(((DbDistinctExpression)e).Argument);
                        if (s.Distinct || s.Limit != null || s.Offset != null || s.OrderBy != null || s.GroupBy != null) s = Wrap(s);
                        s.Distinct = true;
                        s.Projected = true;
                        return s;
                    }
                case DbExpressionKind.GroupBy: return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                    {
                        var j = (DbJoinExpression)e;
                        Shape ls, rs;
                        var left = FromItem(Rel(j.Left.Expression), false, out ls);
                        var right = FromItem(Rel(j.Right.Expression), true, out rs);
                        Push(j.Left.VariableName, ls);
                        Push(j.Right.VariableName, rs);
                        var cond = Sql(j.JoinCondition);
                        Pop(2);
                        var kw = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                               : e.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                        return new Sel
                        {
                            From = left + kw + right + " ON " + cond, IsJoin = true,
                            Proj = Row(ElementType(e.ResultType), new[] { ls, rs })
                        };
                    }
                case DbExpressionKind.CrossJoin:
                    {
                        var c = (DbCrossJoinExpression)e;
                        var parts = new List<string>();
                        var shapes = new List<Shape>();
                        foreach (var input in c.Inputs)
                        {
                            Shape sh;
                            parts.Add(FromItem(Rel(input.Expression), parts.Count > 0, out sh));
                            shapes.Add(sh);
                        }
                        return new Sel { From = string.Join(" CROSS JOIN ", parts), IsJoin = true, Proj = Row(ElementType(e.ResultType), shapes) };
                    }
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                    {
                        var a = (DbApplyExpression)e;
                        Shape ls;
                        var left = FromItem(Rel(a.Input.Expression), false, out ls);
                        Push(a.Input.VariableName, ls);
                        var right = Wrap(Rel(a.Apply.Expression));
                        Pop(1);
                        var from = e.ExpressionKind == DbExpressionKind.CrossApply
                            ? left + " CROSS JOIN LATERAL " + right.From
                            : left + " LEFT JOIN LATERAL " + right.From + " ON TRUE";
                        return new Sel { From = from, IsJoin = true, Proj = Row(ElementType(e.ResultType), new[] { ls, right.Proj }) };
                    }
                case DbExpressionKind.UnionAll:
                case DbExpressionKind.Intersect:
                case DbExpressionKind.Except:
                    {
                        var b = (DbBinaryExpression)e;
                        var alias = NewAlias("t");
                        Shape shape, ignored;
                        var left = Render(Rel(b.Left), alias, out shape);
                        var right = Render(Rel(b.Right), null, out ignored);
                        var op = e.ExpressionKind == DbExpressionKind.UnionAll ? " UNION ALL " : e.ExpressionKind == DbExpressionKind.Intersect ? " INTERSECT " : " EXCEPT ";
                        return new Sel { From = "((" + left + ")" + op + "(" + right + ")) AS " + Q(alias), Proj = shape };
                    }
                case DbExpressionKind.NewInstance:
                    {
                        // A literal collection, e.g. EF's single-row table { 1 }.
                        var n = (DbNewInstanceExpression)e;
                        var alias = NewAlias("t");
                        Shape shape = null;
                        var selects = new List<string>();
                        foreach (var arg in n.Arguments)
                        {
                            Shape sh;
                            selects.Add("(" + Render(new Sel { Proj = ShapeOf(arg) }, alias, out sh) + ")");
                            if (shape == null) shape = sh;
                        }
                        if (selects.Count == 0)
                            selects.Add(Render(new Sel { Proj = NullShape(((CollectionType)e.ResultType.EdmType).TypeUsage), Where = { "FALSE" } }, alias, out shape));
                        return new Sel { From = "(" + string.Join(" UNION ALL ", selects) + ") AS " + Q(alias), Proj = shape };
                    }
                case DbExpressionKind.Function:
                    {
                        // A composable table-valued store function.
                        var f = (DbFunctionExpression)e;
                        var alias = NewAlias(f.Function.Name);
                        var call = FunctionName(f.Function) + "(" + string.Join(", ", f.Arguments.Select(Sql)) + ")";
                        var elem = ElementType(e.ResultType);
                        var shape = IsPrimitive(((CollectionType)e.ResultType.EdmType).TypeUsage)
                            ? new Shape(Q(alias), false) : EntityShape(elem, alias);
                        return new Sel { From = call + " AS " + Q(alias), Proj = shape };
                    }
                default:
                    throw new NotSupportedException("NpgsqlEF6: relational expression " + e.ExpressionKind + " is not supported.");
            }
        }

        string OrderBy(IList<DbSortClause> keys)
        {
            var parts = keys.Where(k => !(k.Expression is DbConstantExpression) && !(k.Expression is DbParameterReferenceExpression))
                            .Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")).ToList();
            return parts.Count == 0 ? null : string.Join(", ", parts);
        }

        Sel GroupBy(DbGroupByExpression g)
        {
            var s = Rel(g.Input.Expression);
            if (s.Projected || s.Limit != null || s.Offset != null) s = Wrap(s);
            s.OrderBy = null;
            Push(g.Input.VariableName, s.Proj);
            Push(g.Input.GroupVariableName, s.Proj);
            var values = new List<Shape>();
            var keys = new List<string>();
            foreach (var k in g.Keys)
            {
                var sql = Sql(k);
                keys.Add(IntLiteral.IsMatch(sql) ? Cast(sql, k.ResultType) : sql);
                values.Add(new Shape(sql, IsPredicate(k)));
            }
            foreach (var a in g.Aggregates) values.Add(new Shape(Aggregate(a), false));
            Pop(2);
            if (keys.Count > 0) s.GroupBy = string.Join(", ", keys);
            s.Proj = Row(ElementType(g.ResultType), values);
            s.Projected = true;
            return s;
        }

        string Aggregate(DbAggregate a)
        {
            var fa = a as DbFunctionAggregate;
            if (fa == null) throw new NotSupportedException("NpgsqlEF6: group aggregates (nested collections) are not supported.");
            var args = fa.Arguments.Select(Sql).ToList();
            var arg = (fa.Distinct ? "DISTINCT " : "") + (args.Count == 0 ? "*" : string.Join(", ", args));
            var kind = KindOf(fa.ResultType);
            string fn;
            switch (fa.Function.Name)
            {
                case "Count":
                case "BigCount": fn = "COUNT"; break;
                case "Sum": fn = "SUM"; break;
                case "Avg": fn = "AVG"; break;
                case "Min": fn = kind == PrimitiveTypeKind.Boolean ? "bool_and" : "MIN"; break;
                case "Max": fn = kind == PrimitiveTypeKind.Boolean ? "bool_or" : "MAX"; break;
                case "StDev": fn = "stddev_samp"; break;
                case "StDevP": fn = "stddev_pop"; break;
                case "Var": fn = "var_samp"; break;
                case "VarP": fn = "var_pop"; break;
                default:
                    if (fa.Function.NamespaceName == "Edm") throw new NotSupportedException("NpgsqlEF6: aggregate " + fa.Function.Name + " is not supported.");
                    fn = FunctionName(fa.Function); break;
            }
            var call = fn + "(" + arg + ")";
            if (fn == "AVG" && IsIntegerKind(kind)) call = "trunc(" + call + ")";
            return Cast(call, fa.ResultType);
        }

        // ---------------------------------------------------------------- values

        static bool IsPredicate(DbExpression e)
        {
            if (!IsPrimitive(e.ResultType) || KindOf(e.ResultType) != PrimitiveTypeKind.Boolean) return false;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Property:
                case DbExpressionKind.VariableReference:
                case DbExpressionKind.Constant:
                case DbExpressionKind.ParameterReference:
                case DbExpressionKind.Null:
                case DbExpressionKind.Case:
                case DbExpressionKind.Cast:
                case DbExpressionKind.Element:
                    return false;
                default:
                    return true;
            }
        }

        static Shape NullShape(TypeUsage t)
        {
            if (IsPrimitive(t)) return new Shape("CAST(NULL AS " + StoreTypeName(t) + ")", false);
            return new Shape(ColumnsOf(t.EdmType).Select(p => new KeyValuePair<string, Shape>(p.Name, NullShape(p.TypeUsage))).ToList());
        }

        Shape ShapeOf(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.VariableReference: return Lookup(((DbVariableReferenceExpression)e).VariableName);
                case DbExpressionKind.Property:
                    {
                        var p = (DbPropertyExpression)e;
                        return ShapeOf(p.Instance)[p.Property.Name];
                    }
            }
            if (IsPrimitive(e.ResultType)) return new Shape(Sql(e), IsPredicate(e));
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.NewInstance:
                    return Row(e.ResultType.EdmType, ((DbNewInstanceExpression)e).Arguments.Select(ShapeOf).ToList());
                case DbExpressionKind.Null: return NullShape(e.ResultType);
                case DbExpressionKind.Case:
                    {
                        var c = (DbCaseExpression)e;
                        var whens = c.When.Select(Sql).ToList();
                        var thens = c.Then.Select(ShapeOf).ToList();
                        return CaseShape(whens, thens, ShapeOf(c.Else));
                    }
                case DbExpressionKind.Element: return ElementShape((DbElementExpression)e);
                default:
                    throw new NotSupportedException("NpgsqlEF6: structured expression " + e.ExpressionKind + " is not supported.");
            }
        }

        // A single-row subquery: one column is a scalar subquery; a row gives one scalar subquery per column.
        Shape ElementShape(DbElementExpression e)
        {
            Shape inner;
            var sel = Rel(e.Argument);
            var alias = NewAlias("t");
            var sql = Render(sel, alias, out inner);
            var leaves = inner.Leaves().ToList();
            if (leaves.Count == 1) return new Shape("(" + Render(sel, null, out inner) + ")", false);
            return MapLeaves(inner, l => new Shape("(SELECT " + l.Sql + " FROM (" + sql + ") AS " + Q(alias) + ")", false));
        }

        static Shape MapLeaves(Shape s, Func<Shape, Shape> f)
        {
            if (s.IsLeaf) return f(s);
            return new Shape(s.Props.Select(p => new KeyValuePair<string, Shape>(p.Key, MapLeaves(p.Value, f))).ToList());
        }

        static Shape CaseShape(List<string> whens, List<Shape> thens, Shape els)
        {
            if (els.IsLeaf)
            {
                var sb = new StringBuilder("CASE");
                for (var i = 0; i < whens.Count; i++) sb.Append(" WHEN ").Append(whens[i]).Append(" THEN ").Append(thens[i].Sql);
                return new Shape(sb.Append(" ELSE ").Append(els.Sql).Append(" END").ToString(), false);
            }
            return new Shape(els.Props.Select((p, i) => new KeyValuePair<string, Shape>(p.Key,
                CaseShape(whens, thens.Select(t => t.Props[i].Value).ToList(), p.Value))).ToList());
        }

        string SubQuery(DbExpression collection)
        {
            Shape ignored;
            return "(" + Render(Rel(collection), null, out ignored) + ")";
        }

        string Sql(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant: return Constant((DbConstantExpression)e);
                case DbExpressionKind.Null: return "CAST(NULL AS " + StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.ParameterReference: return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Property:
                case DbExpressionKind.VariableReference:
                    {
                        var s = ShapeOf(e);
                        if (!s.IsLeaf) throw new NotSupportedException("NpgsqlEF6: a row used as a scalar value.");
                        return s.Sql;
                    }
                case DbExpressionKind.Equals: return Compare(e, " = ");
                case DbExpressionKind.NotEquals: return Compare(e, " <> ");
                case DbExpressionKind.GreaterThan: return Compare(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Compare(e, " >= ");
                case DbExpressionKind.LessThan: return Compare(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Compare(e, " <= ");
                case DbExpressionKind.And: return Binary((DbBinaryExpression)e, " AND ");
                case DbExpressionKind.Or: return Binary((DbBinaryExpression)e, " OR ");
                case DbExpressionKind.Not:
                    {
                        var arg = ((DbNotExpression)e).Argument;
                        if (arg.ExpressionKind == DbExpressionKind.IsEmpty)
                            return "(EXISTS " + SubQuery(((DbIsEmptyExpression)arg).Argument) + ")";
                        return "(NOT " + Sql(arg) + ")";
                    }
                case DbExpressionKind.IsEmpty: return "(NOT EXISTS " + SubQuery(((DbIsEmptyExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    {
                        var arg = ((DbIsNullExpression)e).Argument;
                        if (IsPrimitive(arg.ResultType)) return "(" + Sql(arg) + " IS NULL)";
                        return "(" + string.Join(" AND ", ShapeOf(arg).Leaves().Select(l => l.Sql + " IS NULL")) + ")";
                    }
                case DbExpressionKind.Like:
                    {
                        var l = (DbLikeExpression)e;
                        var escape = l.Escape.ExpressionKind == DbExpressionKind.Null ? "''"
                                   : l.Escape is DbConstantExpression ? Literal((string)((DbConstantExpression)l.Escape).Value) : Sql(l.Escape);
                        return "(" + Sql(l.Argument) + " LIKE " + Sql(l.Pattern) + " ESCAPE " + escape + ")";
                    }
                case DbExpressionKind.Plus: return Arith(e, " + ");
                case DbExpressionKind.Minus: return Arith(e, " - ");
                case DbExpressionKind.Multiply: return Arith(e, " * ");
                case DbExpressionKind.Divide: return Arith(e, " / ");
                case DbExpressionKind.Modulo: return Arith(e, " % ");
                case DbExpressionKind.UnaryMinus: return "(-" + Sql(((DbArithmeticExpression)e).Arguments[0]) + ")";
                case DbExpressionKind.Case:
                    {
                        var c = (DbCaseExpression)e;
                        var sb = new StringBuilder("CASE");
                        for (var i = 0; i < c.When.Count; i++) sb.Append(" WHEN ").Append(Sql(c.When[i])).Append(" THEN ").Append(Sql(c.Then[i]));
                        return sb.Append(" ELSE ").Append(Sql(c.Else)).Append(" END").ToString();
                    }
                case DbExpressionKind.Cast: return CastExpr((DbCastExpression)e);
                case DbExpressionKind.Function: return Function((DbFunctionExpression)e);
                case DbExpressionKind.In:
                    {
                        var i = (DbInExpression)e;
                        if (i.List.Count == 0) return "FALSE";
                        return "(" + Sql(i.Item) + " IN (" + string.Join(", ", i.List.Select(Sql)) + "))";
                    }
                case DbExpressionKind.Element:
                    {
                        var s = ElementShape((DbElementExpression)e);
                        if (!s.IsLeaf) throw new NotSupportedException("NpgsqlEF6: a row used as a scalar value.");
                        return s.Sql;
                    }
                case DbExpressionKind.Any:
                case DbExpressionKind.All:
                    {
                        var q = (DbQuantifierExpression)e;
                        var s = Input(q.Input, x => !x.Projected && x.Limit == null && x.Offset == null);
                        var pred = Sql(q.Predicate);
                        Pop(1);
                        s.Where.Add(e.ExpressionKind == DbExpressionKind.Any ? pred : "(" + pred + ") IS NOT TRUE");
                        Shape ignored;
                        return "(" + (e.ExpressionKind == DbExpressionKind.Any ? "" : "NOT ") + "EXISTS (" + Render(s, null, out ignored) + "))";
                    }
                default:
                    throw new NotSupportedException("NpgsqlEF6: expression " + e.ExpressionKind + " is not supported.");
            }
        }

        string Compare(DbExpression e, string op)
        {
            var c = (DbComparisonExpression)e;
            return "(" + Sql(c.Left) + op + Sql(c.Right) + ")";
        }

        string Binary(DbBinaryExpression b, string op) { return "(" + Sql(b.Left) + op + Sql(b.Right) + ")"; }

        string Arith(DbExpression e, string op)
        {
            var a = (DbArithmeticExpression)e;
            return "(" + Sql(a.Arguments[0]) + op + Sql(a.Arguments[1]) + ")";
        }

        string CastExpr(DbCastExpression c)
        {
            var arg = Sql(c.Argument);
            if (IsPrimitive(c.ResultType) && IsPrimitive(c.Argument.ResultType) && IsIntegerKind(KindOf(c.ResultType)))
            {
                var from = KindOf(c.Argument.ResultType);
                if (from == PrimitiveTypeKind.Decimal || from == PrimitiveTypeKind.Double || from == PrimitiveTypeKind.Single)
                    arg = "trunc(" + arg + ")"; // .NET truncates, PostgreSQL rounds
            }
            return Cast(arg, c.ResultType);
        }

        string Constant(DbConstantExpression c)
        {
            var v = c.Value;
            if (constantsAsParameters) return AddParameter(v, c.ResultType);
            var inv = CultureInfo.InvariantCulture;
            if (v is bool) return (bool)v ? "TRUE" : "FALSE";
            if (v is int) return (int)v < 0 ? "(" + ((int)v).ToString(inv) + ")" : ((int)v).ToString(inv);
            if (v is short || v is byte || v is sbyte) return "CAST(" + Convert.ToInt32(v).ToString(inv) + " AS int2)";
            if (v is long) return "CAST(" + ((long)v).ToString(inv) + " AS int8)";
            if (v is decimal) return "CAST(" + ((decimal)v).ToString(inv) + " AS numeric)";
            if (v is double && !double.IsNaN((double)v) && !double.IsInfinity((double)v)) return "CAST(" + ((double)v).ToString("R", inv) + " AS float8)";
            if (v is float && !float.IsNaN((float)v) && !float.IsInfinity((float)v)) return "CAST(" + ((float)v).ToString("R", inv) + " AS float4)";
            return AddParameter(v, c.ResultType);
        }

        static string FunctionName(EdmFunction f)
        {
            var name = string.IsNullOrEmpty(f.StoreFunctionNameAttribute) ? f.Name : f.StoreFunctionNameAttribute;
            if (f.BuiltInAttribute) return name;
            return Q(SchemaOf(f.Schema)) + "." + Q(name);
        }

        string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Sql).ToList();
            if (f.Function.NamespaceName != "Edm")
            {
                if (f.Function.NiladicFunctionAttribute) return FunctionName(f.Function);
                return FunctionName(f.Function) + "(" + string.Join(", ", a) + ")";
            }
            switch (f.Function.Name)
            {
                // strings
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(strpos(" + a[0] + ", " + a[1] + ") = 1)";
                case "EndsWith": return "(right(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                case "Length": return "length(" + a[0] + ")";
                case "Substring": return "substr(" + a[0] + ", CAST(" + a[1] + " AS int4), CAST(" + a[2] + " AS int4))";
                case "Left": return "left(" + a[0] + ", CAST(" + a[1] + " AS int4))";
                case "Right": return "right(" + a[0] + ", CAST(" + a[1] + " AS int4))";
                case "Trim": return "btrim(" + a[0] + ")";
                case "LTrim": return "ltrim(" + a[0] + ")";
                case "RTrim": return "rtrim(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "Replace": return "replace(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Reverse": return "reverse(" + a[0] + ")";
                // dates
                case "Year":
                case "Month":
                case "Day":
                case "Hour":
                case "Minute":
                    return "CAST(EXTRACT(" + f.Function.Name.ToUpperInvariant() + " FROM " + a[0] + ") AS int4)";
                case "Second": return "CAST(FLOOR(EXTRACT(SECOND FROM " + a[0] + ")) AS int4)";
                case "Millisecond": return "(CAST(FLOOR(EXTRACT(MILLISECONDS FROM " + a[0] + ")) AS int4) % 1000)";
                case "DayOfYear": return "CAST(EXTRACT(DOY FROM " + a[0] + ") AS int4)";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "now()";
                case "TruncateTime": return "date_trunc('day', " + Ts(a[0]) + ")";
                case "CreateDateTime": return "make_timestamp(" + string.Join(", ", a) + ")";
                case "AddYears": return AddInterval(a, "1 year");
                case "AddMonths": return AddInterval(a, "1 month");
                case "AddDays": return AddInterval(a, "1 day");
                case "AddHours": return AddInterval(a, "1 hour");
                case "AddMinutes": return AddInterval(a, "1 minute");
                case "AddSeconds": return AddInterval(a, "1 second");
                case "AddMilliseconds": return AddInterval(a, "1 millisecond");
                case "AddMicroseconds": return AddInterval(a, "1 microsecond");
                case "AddNanoseconds": return "(" + Ts(a[0]) + " + (" + a[1] + ") / 1000.0 * INTERVAL '1 microsecond')";
                case "DiffYears": return "CAST(EXTRACT(YEAR FROM " + a[1] + ") - EXTRACT(YEAR FROM " + a[0] + ") AS int4)";
                case "DiffMonths":
                    return "CAST((EXTRACT(YEAR FROM " + a[1] + ") - EXTRACT(YEAR FROM " + a[0] + ")) * 12 + EXTRACT(MONTH FROM " + a[1] + ") - EXTRACT(MONTH FROM " + a[0] + ") AS int4)";
                case "DiffDays": return "(CAST(" + a[1] + " AS date) - CAST(" + a[0] + " AS date))";
                case "DiffHours": return DiffTrunc(a, "hour", 3600);
                case "DiffMinutes": return DiffTrunc(a, "minute", 60);
                case "DiffSeconds": return DiffTrunc(a, "second", 1);
                case "DiffMilliseconds": return "CAST(FLOOR(EXTRACT(EPOCH FROM (" + Ts(a[1]) + " - " + Ts(a[0]) + ")) * 1000) AS int4)";
                case "DiffMicroseconds": return "CAST(FLOOR(EXTRACT(EPOCH FROM (" + Ts(a[1]) + " - " + Ts(a[0]) + ")) * 1000000) AS int4)";
                // math
                case "Abs": return "abs(" + a[0] + ")";
                case "Ceiling": return Cast("ceiling(" + a[0] + ")", f.ResultType);
                case "Floor": return Cast("floor(" + a[0] + ")", f.ResultType);
                case "Round":
                    return a.Count == 1 ? Cast("round(CAST(" + a[0] + " AS numeric))", f.ResultType)
                                        : Cast("round(CAST(" + a[0] + " AS numeric), " + a[1] + ")", f.ResultType);
                case "Truncate":
                    return a.Count == 1 ? Cast("trunc(CAST(" + a[0] + " AS numeric))", f.ResultType)
                                        : Cast("trunc(CAST(" + a[0] + " AS numeric), " + a[1] + ")", f.ResultType);
                case "Power": return Cast("power(" + a[0] + ", " + a[1] + ")", f.ResultType);
                case "NewGuid": return "gen_random_uuid()";
                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "(" + a[0] + " # " + a[1] + ")";
                case "BitwiseNot": return "(~" + a[0] + ")";
                default:
                    throw new NotSupportedException("NpgsqlEF6: canonical function Edm." + f.Function.Name + " is not supported.");
            }
        }

        static string Ts(string x) { return "CAST(" + x + " AS timestamp)"; }

        static string AddInterval(List<string> a, string unit)
        {
            return "(" + Ts(a[0]) + " + (" + a[1] + ") * INTERVAL '" + unit + "')";
        }

        static string DiffTrunc(List<string> a, string unit, int seconds)
        {
            return "CAST((EXTRACT(EPOCH FROM date_trunc('" + unit + "', " + Ts(a[1]) + ")) - EXTRACT(EPOCH FROM date_trunc('" + unit + "', " + Ts(a[0]) + "))) / "
                + seconds.ToString(CultureInfo.InvariantCulture) + " AS int4)";
        }

        // ---------------------------------------------------------------- insert, update, delete, function calls

        string Target(DbModificationCommandTree tree, out EntitySetBase set)
        {
            set = ((DbScanExpression)tree.Target.Expression).Target;
            Push(tree.Target.VariableName, EntityShape(set.ElementType, null));
            return TableSql(set);
        }

        string Returning(DbExpression returning)
        {
            if (returning == null) return "";
            var items = new List<string>();
            Flatten(ShapeOf(returning), "C", items, new HashSet<string>(), null);
            return " RETURNING " + string.Join(", ", items);
        }

        static string Column(DbSetClause c) { return Q(((DbPropertyExpression)c.Property).Property.Name); }

        string Insert(DbInsertCommandTree tree)
        {
            EntitySetBase set;
            var sb = new StringBuilder("INSERT INTO ").Append(Target(tree, out set));
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            if (clauses.Count == 0) sb.Append(" DEFAULT VALUES");
            else sb.Append(" (").Append(string.Join(", ", clauses.Select(Column)))
                   .Append(") VALUES (").Append(string.Join(", ", clauses.Select(c => Sql(c.Value)))).Append(")");
            return sb.Append(Returning(tree.Returning)).ToString();
        }

        string Update(DbUpdateCommandTree tree)
        {
            EntitySetBase set;
            var sb = new StringBuilder("UPDATE ").Append(Target(tree, out set)).Append(" SET ");
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            if (clauses.Count == 0)
            {
                // nothing to set (e.g. only server values wanted): touch a key column so that the row count still comes back
                var key = Q(((EntityType)set.ElementType).KeyMembers[0].Name);
                sb.Append(key).Append(" = ").Append(key);
            }
            else sb.Append(string.Join(", ", clauses.Select(c => Column(c) + " = " + Sql(c.Value))));
            if (tree.Predicate != null) sb.Append(" WHERE ").Append(Sql(tree.Predicate));
            return sb.Append(Returning(tree.Returning)).ToString();
        }

        string Delete(DbDeleteCommandTree tree)
        {
            EntitySetBase set;
            var sb = new StringBuilder("DELETE FROM ").Append(Target(tree, out set));
            if (tree.Predicate != null) sb.Append(" WHERE ").Append(Sql(tree.Predicate));
            return sb.ToString();
        }

        // Function imports: a PostgreSQL function called with the SSDL parameters in their declared order.
        static string FunctionCall(DbFunctionCommandTree tree)
        {
            var f = tree.EdmFunction;
            if (!string.IsNullOrEmpty(f.CommandTextAttribute)) return f.CommandTextAttribute;
            var args = f.Parameters.Select(p => "@" + p.Name);
            return "SELECT * FROM " + FunctionName(f) + "(" + string.Join(", ", args) + ")";
        }
    }
}
