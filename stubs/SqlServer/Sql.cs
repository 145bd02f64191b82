// Stand-in for SQL Server used for development and tests: T-SQL tokenizer, statement splitter,
// T-SQL -> SQLite rewriting and the SQL type model.
using System.Globalization;
using System.Text;
using static System.StringComparison;

namespace SqlServerStandIn;

/// <summary>
/// Turns T-SQL text into tokens, splits the tokens into statements, rewrites each statement as
/// SQLite text and works out SQL Server column types for result sets. Tokenize builds the token
/// list that Split, Output, MergeToInserts, Translate and SelectHints then work on, and Aliases
/// gives SelectHints the table behind each alias. Only a subset of T-SQL is handled, and the
/// rewritten statements run with SQLite semantics, not SQL Server's.
/// </summary>
enum TK { Word, Quoted, Str, Num, Param, Op }

sealed record Tok(TK K, string S, bool Sp)
{
  public bool Is(string w) => (K == TK.Word && S.Equals(w, OrdinalIgnoreCase)) || (K == TK.Op && S == w);
  public bool IsName => K == TK.Word || K == TK.Quoted;
  public string Emit() => K switch
  {
    TK.Quoted => "\"" + S.Replace("\"", "\"\"") + "\"",
    TK.Str => "'" + S.Replace("'", "''") + "'",
    TK.Param => "@" + S.ToLowerInvariant(),
    _ => S
  };
}

/// <summary>SQL Server column/parameter type: K = i(int) b(bit) f(float) d(decimal) t(datetime) 2(datetime2) D(date) g(guid) s(string) x(binary).</summary>
sealed record SqlT(char K, int Size = 0, byte Prec = 18, byte Scale = 0)
{
  public static SqlT? Parse(string? decl)
  {
    if (string.IsNullOrWhiteSpace(decl)) return null;
    var d = decl.Trim().Trim('"', '[', ']').ToLowerInvariant().Replace(" ", "");
    int p = d.IndexOf('('); string n = p < 0 ? d : d[..p];
    var a = p < 0 ? Array.Empty<string>() : d[(p + 1)..].TrimEnd(')').Split(',');
    int A(int i, int def) => a.Length > i && int.TryParse(a[i], out var v) ? v : (a.Length > i && a[i] == "max" ? int.MaxValue : def);
    return n switch
    {
      "int" or "integer" => new('i', 4), "bigint" => new('i', 8), "smallint" => new('i', 2), "tinyint" => new('i', 1),
      "bit" => new('b'), "float" or "double" => new('f', 8), "real" => new('f', 4),
      "decimal" or "numeric" => new('d', 0, (byte)A(0, 18), (byte)A(1, 0)),
      "money" => new('d', 0, 19, 4), "smallmoney" => new('d', 0, 10, 4),
      "datetime" or "smalldatetime" => new('t'), "datetime2" => new('2', 0, 0, (byte)A(0, 7)), "date" => new('D'),
      "uniqueidentifier" => new('g'),
      "varbinary" or "binary" or "image" or "blob" => new('x', A(0, int.MaxValue)),
      "text" or "ntext" or "xml" => new('s', int.MaxValue),
      _ when n.Contains("char") || n == "sysname" || n == "time" || n == "datetimeoffset" => new('s', A(0, n == "sysname" ? 128 : 4000)),
      _ => null
    };
  }
}

static class Sql
{
  static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
  public const string Now = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime')||'0000')";
  const string NewId = "(upper(hex(randomblob(4))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(6))))";

  public static List<Tok> Tokenize(string s)
  {
    var r = new List<Tok>(); int i = 0; bool sp = false;
    while (i < s.Length)
    {
      char c = s[i];
      if (char.IsWhiteSpace(c)) { i++; sp = true; continue; }
      if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; sp = true; continue; }
      // A block comment ends at the first closing marker, so a nested block comment ends early
      // here, while SQL Server lets block comments nest.
      if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; sp = true; continue; }
      int st = i;
      // N'...' and '...' give the same string token, so the difference SQL Server makes between
      // Unicode and non-Unicode literals is lost.
      if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
      {
        if (c != '\'') i++;
        var b = new StringBuilder(); i++;
        while (i < s.Length) { if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { b.Append('\''); i += 2; continue; } i++; break; } b.Append(s[i++]); }
        r.Add(new(TK.Str, b.ToString(), sp));
      }
      else if (c == '[' || c == '"')
      {
        char close = c == '[' ? ']' : '"'; var b = new StringBuilder(); i++;
        while (i < s.Length) { if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { b.Append(close); i += 2; continue; } i++; break; } b.Append(s[i++]); }
        r.Add(new(TK.Quoted, b.ToString(), sp));
      }
      else if (c == '@' && i + 1 < s.Length && s[i + 1] == '@') { i += 2; while (i < s.Length && IsW(s[i])) i++; r.Add(new(TK.Word, s[st..i].ToUpperInvariant(), sp)); }
      else if (c == '@') { i++; while (i < s.Length && IsW(s[i])) i++; r.Add(new(TK.Param, s[(st + 1)..i], sp)); }
      else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
      {
        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
        if (i < s.Length && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
        r.Add(new(TK.Num, s[st..i], sp));
      }
      else if (IsW(c)) { while (i < s.Length && IsW(s[i])) i++; r.Add(new(TK.Word, s[st..i], sp)); }
      else
      {
        string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
        if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||") { r.Add(new(TK.Op, two, sp)); i += 2; }
        else { r.Add(new(TK.Op, c.ToString(), sp)); i++; }
      }
      sp = false;
    }
    return r;
  }
  static bool IsW(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';

  public static int Match(List<Tok> t, int open)
  {
    int d = 0;
    for (int i = open; i < t.Count; i++) { if (t[i].Is("(")) d++; else if (t[i].Is(")") && --d == 0) return i; }
    return t.Count - 1;
  }

  static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
  { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "EXEC", "EXECUTE", "DECLARE", "RETURN", "PRINT", "IF", "WHILE", "MERGE", "CREATE", "DROP", "ALTER", "TRUNCATE", "COMMIT", "ROLLBACK", "SAVE", "USE", "GO" };

  /// <summary>Splits T-SQL into statements on ';' and on statement-starting keywords; drops bare BEGIN/END blocks.</summary>
  public static List<List<Tok>> Split(List<Tok> t)
  {
    var res = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0, cases = 0;
    void Flush() { if (cur.Count > 0) res.Add(cur); cur = new(); }
    for (int i = 0; i < t.Count; i++)
    {
      var k = t[i];
      if (k.Is("(")) depth++; else if (k.Is(")")) depth--;
      if (depth == 0)
      {
        if (k.Is(";")) { Flush(); continue; }
        if (k.Is("CASE")) cases++;
        else if (k.Is("END") && cases > 0) cases--;
        else if (k.Is("END") || (k.Is("BEGIN") && !(i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION")))))
        {
          if (i + 1 < t.Count && (t[i + 1].Is("TRY") || t[i + 1].Is("CATCH"))) i++;
          Flush(); continue;
        }
        else if (k.K == TK.Word && Starters.Contains(k.S) && cur.Count > 0 && !Continues(cur, k)) Flush();
      }
      cur.Add(k);
    }
    Flush();
    return res;
  }

  static bool Continues(List<Tok> cur, Tok k)
  {
    var first = cur[0]; var prev = cur[^1];
    if (first.Is("CREATE") || first.Is("ALTER"))
      return !(k.Is("CREATE") || k.Is("ALTER") || k.Is("DROP") || k.Is("INSERT") || k.Is("EXEC") || k.Is("GO") || k.Is("SELECT"));
    if (first.Is("MERGE")) return true;
    if (prev.Is("ON") && (k.Is("DELETE") || k.Is("UPDATE"))) return true;
    if (k.Is("SELECT"))
      return prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")
        || (first.Is("INSERT") && !cur.Any(x => x.Is("VALUES") || x.Is("SELECT")));
    if (k.Is("SET")) return first.Is("UPDATE") && !cur.Any(x => x.Is("SET"));
    return false;
  }

  /// <summary>Scalar value of a literal/parameter token sequence (EXEC arguments, parameter defaults).</summary>
  public static object? Literal(List<Tok> t, IDictionary<string, object?> vars)
  {
    if (t.Count == 0 || t[0].Is("NULL")) return null;
    bool neg = t[0].Is("-"); var k = neg && t.Count > 1 ? t[1] : t[0];
    switch (k.K)
    {
      case TK.Str: return k.S;
      case TK.Param: return vars.TryGetValue(k.S, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"@{k.S}\".");
      case TK.Num:
        if (long.TryParse(k.S, NumberStyles.Integer, Inv, out var l)) return neg ? -l : l;
        var dv = decimal.Parse(k.S, NumberStyles.Float, Inv); return neg ? -dv : dv;
      default: return k.S;
    }
  }

  /// <summary>
  /// Casts map only to SQLite storage classes: decimal and money become REAL and character types
  /// become TEXT with no length. A result is therefore neither rounded to the declared scale nor
  /// cut to the declared length, as SQL Server would do.
  /// </summary>
  static string MapCastType(string tsql)
  {
    var t = SqlT.Parse(tsql);
    return t?.K switch { 'i' or 'b' => "INTEGER", 'f' or 'd' => "REAL", null => "NUMERIC", _ => "TEXT" };
  }

  /// <summary>Rewrites CAST/CONVERT target types and CONVERT argument order in place.</summary>
  static List<Tok> Casts(List<Tok> t)
  {
    var o = new List<Tok>(t);
    for (int i = 0; i + 1 < o.Count; i++)
    {
      bool conv = o[i].Is("CONVERT");
      if (!(conv || o[i].Is("CAST")) || !o[i + 1].Is("(")) continue;
      int e = Match(o, i + 1);
      var inner = o.GetRange(i + 2, e - i - 2);
      List<Tok> expr; string type;
      if (conv)
      {
        var args = Args(inner); type = string.Concat(args[0].Select(x => x.S)); expr = args.Count > 1 ? args[1] : new();
      }
      else
      {
        int d = 0, asAt = -1;
        for (int j = 0; j < inner.Count; j++) { if (inner[j].Is("(")) d++; else if (inner[j].Is(")")) d--; else if (d == 0 && inner[j].Is("AS")) asAt = j; }
        if (asAt < 0) continue;
        type = string.Concat(inner.Skip(asAt + 1).Select(x => x.S)); expr = inner.GetRange(0, asAt);
      }
      var rep = new List<Tok> { new(TK.Word, "CAST", o[i].Sp), new(TK.Op, "(", false) };
      rep.AddRange(expr); rep.Add(new(TK.Word, "AS", true)); rep.Add(new(TK.Word, MapCastType(type), true)); rep.Add(new(TK.Op, ")", false));
      o.RemoveRange(i, e - i + 1); o.InsertRange(i, rep);
    }
    return o;
  }

  public static List<List<Tok>> Args(List<Tok> t)
  {
    var r = new List<List<Tok>> { new() }; int d = 0;
    foreach (var k in t)
    {
      if (k.Is("(")) d++; else if (k.Is(")")) d--;
      if (d == 0 && k.Is(",")) { r.Add(new()); continue; }
      r[^1].Add(k);
    }
    return r;
  }

  /// <summary>Moves an OUTPUT clause of INSERT/UPDATE/DELETE to a trailing RETURNING clause.</summary>
  public static List<Tok> Output(List<Tok> t, out List<Tok>? returning)
  {
    returning = null;
    if (!(t[0].Is("INSERT") || t[0].Is("UPDATE") || t[0].Is("DELETE"))) return t;
    int d = 0, at = -1;
    for (int i = 0; i < t.Count; i++) { if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--; else if (d == 0 && t[i].Is("OUTPUT")) { at = i; break; } }
    if (at < 0) return t;
    int end = at + 1; d = 0;
    for (; end < t.Count; end++)
    {
      if (t[end].Is("(")) d++; else if (t[end].Is(")")) d--;
      else if (d == 0 && (t[end].Is("VALUES") || t[end].Is("WHERE") || t[end].Is("SELECT") || t[end].Is("FROM") || t[end].Is("DEFAULT") || t[end].Is("INTO"))) break;
    }
    var ret = new List<Tok>();
    for (int i = at + 1; i < end; i++)
    {
      if ((t[i].Is("INSERTED") || t[i].Is("DELETED")) && i + 2 < end && t[i + 1].Is(".")) { ret.Add(t[i + 2] with { Sp = t[i].Sp }); i += 2; continue; }
      ret.Add(t[i]);
    }
    if (end < t.Count && t[end].Is("INTO")) throw new SqlError(50000, "OUTPUT ... INTO is not supported by the stand-in.");
    var o = t.Take(at).Concat(t.Skip(end)).ToList();
    o.Add(new(TK.Word, "RETURNING", true)); o.AddRange(ret); returning = ret;
    return o;
  }

  /// <summary>Insert-only MERGE ... USING (VALUES ...) AS i (...) ON 1=0 WHEN NOT MATCHED THEN INSERT ... OUTPUT ...
  /// (what EF Core sends for several inserts) becomes one INSERT ... OUTPUT per source row.</summary>
  public static List<List<Tok>> MergeToInserts(List<Tok> t)
  {
    int u = t.FindIndex(x => x.Is("USING")), ins = t.FindIndex(x => x.Is("INSERT"));
    if (u < 0 || ins < 0 || !t[u + 1].Is("(") || t.Any(x => x.Is("MATCHED")) && t.FindIndex(x => x.Is("MATCHED")) != t.FindLastIndex(x => x.Is("MATCHED")))
      throw new SqlError(50000, "stand-in: only insert-only MERGE ... USING (VALUES ...) is supported");
    var target = t.GetRange(1, u - 1).Where(x => !x.Is("INTO")).ToList();
    int m = Match(t, u + 1);
    var rows = Args(t.GetRange(u + 3, m - u - 3)).Select(r => Args(r.GetRange(1, r.Count - 2))).ToList();
    int a = m + 1; if (t[a].Is("AS")) a++;
    string alias = t[a].S;
    int co = a + 1, cc = Match(t, co);
    var names = Args(t.GetRange(co + 1, cc - co - 1)).Select(x => x[0].S.ToLowerInvariant()).ToList();
    int ic = ins + 1, icEnd = Match(t, ic), vo = icEnd + 2, vEnd = Match(t, vo);
    var res = new List<List<Tok>>();
    foreach (var row in rows)
    {
      List<Tok> Sub(IEnumerable<Tok> src)
      {
        var l = src.ToList(); var o = new List<Tok>();
        for (int i = 0; i < l.Count; i++)
        {
          int ix;
          if (i + 2 < l.Count && l[i].IsName && l[i].S.Equals(alias, OrdinalIgnoreCase) && l[i + 1].Is(".") && (ix = names.IndexOf(l[i + 2].S.ToLowerInvariant())) >= 0)
          { o.Add(new(TK.Op, "(", true)); o.AddRange(row[ix]); o.Add(new(TK.Op, ")", false)); i += 2; }
          else o.Add(l[i]);
        }
        return o;
      }
      var st = new List<Tok> { new(TK.Word, "INSERT", false), new(TK.Word, "INTO", true) };
      st.AddRange(target); st.AddRange(t.GetRange(ic, icEnd - ic + 1));
      int outAt = t.FindIndex(vEnd, x => x.Is("OUTPUT"));
      if (outAt >= 0) st.AddRange(Sub(t.Skip(outAt)));
      st.Add(new(TK.Word, "VALUES", true)); st.AddRange(Sub(t.GetRange(vo, vEnd - vo + 1)));
      res.Add(st);
    }
    return res;
  }

  /// <summary>Translates one DML/query statement to SQLite text.</summary>
  public static string Translate(List<Tok> input, Func<string, string?> sysVar)
  {
    var t = Casts(input);
    var sb = new StringBuilder(); int depth = 0;
    var tops = new Stack<(int d, string lim)>();
    void W(string s, bool sp) { if (sp && sb.Length > 0) sb.Append(' '); sb.Append(s); }
    void Lim(int d) { while (tops.Count > 0 && tops.Peek().d == d) W("LIMIT " + tops.Pop().lim, true); }
    string Group(ref int i) // token or parenthesised group starting at i; returns SQLite text, i = last token
    {
      if (t[i].Is("(")) { int e = Match(t, i); var s = Translate(t.GetRange(i, e - i + 1), sysVar); i = e; return s; }
      return Translate(new() { t[i] }, sysVar);
    }
    for (int i = 0; i < t.Count; i++)
    {
      var k = t[i]; bool nextParen = i + 1 < t.Count && t[i + 1].Is("(");
      if (k.Is("(")) { depth++; W("(", k.Sp); continue; }
      if (k.Is(")")) { Lim(depth); depth--; W(")", k.Sp); continue; }
      if (k.IsName && k.S.Equals("dbo", OrdinalIgnoreCase) && i + 2 < t.Count && t[i + 1].Is(".")) { i++; t[i + 1] = t[i + 1] with { Sp = k.Sp }; continue; }
      if (k.Is("DATEPART") && nextParen && i + 3 < t.Count) { depth++; W($"tsql_datepart('{t[i + 2].S}',", k.Sp); i += 3; continue; }
      if (k.Is("SELECT"))
      {
        W("SELECT", k.Sp);
        if (i + 1 < t.Count && t[i + 1].Is("DISTINCT")) { W("DISTINCT", true); i++; }
        if (i + 1 < t.Count && t[i + 1].Is("TOP"))
        {
          i += 2; tops.Push((depth, Group(ref i)));
        }
        continue;
      }
      if (k.Is("OFFSET"))
      {
        i++; string off = Group(ref i); i++; // ROWS
        string lim = "-1";
        if (i + 1 < t.Count && t[i + 1].Is("FETCH")) { i += 3; lim = Group(ref i); i += 2; }
        W($"LIMIT {lim} OFFSET {off}", true); continue;
      }
      // Table hints such as NOLOCK are dropped, so they have no locking effect here, unlike in SQL
      // Server.
      if (k.Is("WITH") && nextParen && i + 2 < t.Count && t[i + 2].K == TK.Word && t[i + 2].S.ToUpperInvariant() is "NOLOCK" or "ROWLOCK" or "UPDLOCK" or "HOLDLOCK")
      { i = Match(t, i + 1); continue; }
      if (k.K == TK.Word)
      {
        string u = k.S.ToUpperInvariant();
        // @@ROWCOUNT maps to SQLite changes(), which counts only rows changed by the last INSERT,
        // UPDATE or DELETE, while in SQL Server it also counts the rows a SELECT returns.
        string? rep = u switch
        {
          "ISNULL" when nextParen => "IFNULL", "COUNT_BIG" => "COUNT", "LEFT" when nextParen => "tsql_left", "RIGHT" when nextParen => "tsql_right",
          "SCOPE_IDENTITY" => "last_insert_rowid", "CURRENT_TIMESTAMP" => Now,
          "@@ROWCOUNT" => "changes()", "@@IDENTITY" => "last_insert_rowid()",
          _ when u.StartsWith("@@") => sysVar(u) ?? "NULL",
          _ => null
        };
        if (u is "GETDATE" or "SYSDATETIME" or "GETUTCDATE" or "SYSUTCDATETIME" or "NEWID" && nextParen)
        { i = Match(t, i + 1); W(u == "NEWID" ? NewId : Now, k.Sp); continue; }
        if (rep != null) { W(rep, k.Sp); continue; }
      }
      // '+' becomes concatenation only next to a string literal. Between two columns or parameters
      // it stays '+', which SQLite treats as numeric addition where SQL Server would join strings.
      if (k.Is("+") && ((i > 0 && t[i - 1].K == TK.Str) || (i + 1 < t.Count && t[i + 1].K == TK.Str))) { W("||", k.Sp); continue; }
      W(k.Emit(), k.Sp);
    }
    Lim(0);
    return sb.ToString();
  }

  /// <summary>Per select-list item type hints (CAST, COUNT, ISNULL(col), SUM/MIN/MAX(col), alias.col); null when not derivable.</summary>
  public static List<SqlT?>? SelectHints(List<Tok> t, Func<string?, string, SqlT?> col)
  {
    if (!t[0].Is("SELECT")) return null;
    int i = 1; if (i < t.Count && t[i].Is("DISTINCT")) i++;
    if (i < t.Count && t[i].Is("TOP")) { i++; if (t[i].Is("(")) i = Match(t, i); i++; }
    int d = 0, e = i;
    for (; e < t.Count; e++) { if (t[e].Is("(")) d++; else if (t[e].Is(")")) d--; else if (d == 0 && (t[e].Is("FROM") || t[e].Is("UNION") || t[e].Is("WHERE") || t[e].Is("ORDER"))) break; }
    var items = Args(t.GetRange(i, e - i));
    var aliases = Aliases(t);
    SqlT? Col(List<Tok> x)
    {
      if (x.Count >= 3 && x[1].Is(".") && x[0].IsName && x[2].IsName) return col(aliases.GetValueOrDefault(x[0].S.ToLowerInvariant()) ?? x[0].S, x[2].S);
      if (x.Count >= 1 && x[0].IsName && (x.Count == 1 || !x[1].Is("(")))
        foreach (var tb in aliases.Values.Distinct()) { var r = col(tb, x[0].S); if (r != null) return r; }
      return null;
    }
    var res = new List<SqlT?>();
    foreach (var it in items)
    {
      if (it.Count == 0) { res.Add(null); continue; }
      if (it.Any(x => x.Is("*")) && !it.Any(x => x.Is("("))) return null;
      var f = it[0]; SqlT? h = null;
      if (f.Is("CAST") && it.Count > 1 && it[1].Is("(")) h = CastType(it, 0);
      else if (f.Is("CASE")) { int th = it.FindIndex(x => x.Is("THEN")); if (th >= 0 && th + 2 < it.Count && it[th + 1].Is("CAST")) h = CastType(it, th + 1); }
      else if (f.Is("COUNT") || f.Is("LEN") || f.Is("CHARINDEX") || f.Is("DATALENGTH")) h = new('i', 4);
      else if (f.Is("COUNT_BIG")) h = new('i', 8);
      else if (f.Is("SCOPE_IDENTITY") || f.Is("@@IDENTITY")) h = new('d', 0, 38, 0);
      else if (f.Is("GETDATE") || f.Is("SYSDATETIME")) h = f.Is("GETDATE") ? new('t') : new('2', 0, 0, 7);
      else if ((f.Is("ISNULL") || f.Is("COALESCE") || f.Is("SUM") || f.Is("MIN") || f.Is("MAX") || f.Is("AVG") || f.Is("ABS")) && it.Count > 2 && it[1].Is("("))
        h = Col(it.Skip(2).ToList());
      else if (f.IsName) h = Col(it);
      res.Add(h);
    }
    return res;
  }

  static SqlT? CastType(List<Tok> it, int at)
  {
    int e = Match(it, at + 1), d = 0, asAt = -1;
    for (int j = at + 2; j < e; j++) { if (it[j].Is("(")) d++; else if (it[j].Is(")")) d--; else if (d == 0 && it[j].Is("AS")) asAt = j; }
    return asAt < 0 ? null : SqlT.Parse(string.Concat(it.Skip(asAt + 1).Take(e - asAt - 1).Select(x => x.S)));
  }

  static readonly HashSet<string> NotAlias = new(StringComparer.OrdinalIgnoreCase)
  { "ON", "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "GROUP", "ORDER", "UNION", "WITH", "SET", "OUTPUT", "VALUES", "HAVING", "OFFSET" };

  /// <summary>alias (lowercase) -> table name, from FROM/JOIN/UPDATE/INTO clauses.</summary>
  public static Dictionary<string, string> Aliases(List<Tok> t)
  {
    var m = new Dictionary<string, string>();
    for (int i = 0; i + 1 < t.Count; i++)
    {
      if (!(t[i].Is("FROM") || t[i].Is("JOIN") || t[i].Is("UPDATE") || t[i].Is("INTO"))) continue;
      int j = i + 1;
      if (!t[j].IsName) continue;
      if (j + 2 < t.Count && t[j + 1].Is(".") && t[j + 2].IsName) j += 2;
      string tb = t[j].S; m[tb.ToLowerInvariant()] = tb;
      int a = j + 1; if (a < t.Count && t[a].Is("AS")) a++;
      if (a < t.Count && t[a].IsName && !NotAlias.Contains(t[a].S)) m[t[a].S.ToLowerInvariant()] = tb;
    }
    return m;
  }
}

sealed class SqlError(int number, string msg, byte cls = 16) : Exception(msg)
{
  public int Number { get; } = number;
  public byte Class { get; } = cls;
}
