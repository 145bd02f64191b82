// Stand-in for SQL Server used for development and tests: the SQLite-backed store, DDL,
// stored procedures, transactions and statement execution.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using static System.StringComparison;

namespace SqlServerStandIn;

sealed class Session
{
  public bool NoCount, Holds;
  public int TranCount;
  public long TranId;
  public readonly HashSet<string> Savepoints = new(StringComparer.OrdinalIgnoreCase);
}

sealed record ProcParam(string Name, SqlT? Type, List<Tok>? Default);
sealed record Proc(string Name, List<ProcParam> Params, List<List<Tok>> Body);
sealed class ColDef { public string Name = "", Type = ""; public bool Identity, NotNull, Pk, Unique; public string? Default; }
sealed class TableDef { public string Name = ""; public List<ColDef> Cols = new(); public List<string> Cons = new(); }

sealed class Engine : IDisposable
{
  static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
  static readonly StringComparer IC = StringComparer.OrdinalIgnoreCase;
  readonly SqliteConnection db = new("Data Source=:memory:");
  readonly SemaphoreSlim gate = new(1, 1);
  readonly Dictionary<string, Proc> procs = new(IC);
  readonly Dictionary<string, TableDef> tables = new(IC);
  long tranIds;

  public Engine()
  {
    db.Open();
    db.CreateFunction("LEN", (string? s) => s?.TrimEnd().Length);
    db.CreateFunction("CHARINDEX", (string? n, string? h) => n == null || h == null ? (long?)null : h.IndexOf(n, OrdinalIgnoreCase) + 1L);
    db.CreateFunction("CHARINDEX", (string? n, string? h, long st) => n == null || h == null ? (long?)null : h.IndexOf(n, (int)Math.Clamp(st - 1, 0, h.Length), OrdinalIgnoreCase) + 1L);
    db.CreateFunction("tsql_left", (string? s, long n) => s?[..(int)Math.Clamp(n, 0, s.Length)]);
    db.CreateFunction("tsql_right", (string? s, long n) => s?[(s.Length - (int)Math.Clamp(n, 0, s.Length))..]);
    // Only EngineEdition is answered, always with 3; every other property gives NULL here, whereas
    // SQL Server returns values for many of them.
    db.CreateFunction("SERVERPROPERTY", (string? p) => p?.ToLowerInvariant() == "engineedition" ? 3L : (long?)null);
    // Always the same name, and only the form without arguments exists; SQL Server also takes a
    // database id.
    db.CreateFunction("DB_NAME", () => "CertAuth");
    db.CreateFunction("tsql_datepart", (string part, string? v) => v == null ? (long?)null : DatePart(part, DateTime.Parse(v, CultureInfo.InvariantCulture)));
  }

  /// <summary>
  /// Weekday always counts Sunday as 1, whatever SET DATEFIRST says, and parts such as week or
  /// millisecond, which SQL Server accepts, raise error 155 here.
  /// </summary>
  static long DatePart(string part, DateTime d) => part.ToLowerInvariant() switch
  {
    "year" or "yy" or "yyyy" => d.Year, "quarter" or "qq" or "q" => (d.Month + 2) / 3, "month" or "mm" or "m" => d.Month,
    "dayofyear" or "dy" or "y" => d.DayOfYear, "day" or "dd" or "d" => d.Day, "weekday" or "dw" => (long)d.DayOfWeek + 1,
    "hour" or "hh" => d.Hour, "minute" or "mi" or "n" => d.Minute, "second" or "ss" or "s" => d.Second,
    _ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.")
  };

  public void Dispose() { if (gate.Wait(2000)) db.Dispose(); }

  // ---- locking: one session at a time; a session in a transaction keeps the lock across requests ----
  public void Enter(Session s)
  {
    if (s.Holds) return;
    // Only one session runs at a time, and it waits at most 30 seconds; SQL Server locks at a
    // finer grain and by default waits without limit.
    if (!gate.Wait(TimeSpan.FromSeconds(30))) throw new SqlError(1222, "Lock request time out period exceeded.");
    s.Holds = true;
  }
  public void Leave(Session s) { if (s.Holds && s.TranCount == 0) { s.Holds = false; gate.Release(); } }
  public void Close(Session s)
  {
    if (s.TranCount > 0) { try { Sqlite("ROLLBACK"); } catch { } s.TranCount = 0; }
    Leave(s);
  }

  // ---- script ----
  public void RunScript(string text)
  {
    var s = new Session(); var w = new Out(4096);
    foreach (var batch in Regex.Split(text, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
    {
      var t = Sql.Tokenize(batch);
      if (t.Count == 0) continue;
      if (IsProcDef(t)) { DefineProc(t); continue; }
      foreach (var st in Sql.Split(t))
      {
        // IF and WHILE statements in a script are skipped with a note on stderr, not run as SQL
        // Server would run them.
        if (st[0].Is("IF") || st[0].Is("WHILE")) { Console.Error.WriteLine("stand-in: skipped script statement: " + string.Join(" ", st.Take(8).Select(x => x.S))); continue; }
        try { Enter(s); Stmt(s, st, new(IC), w, false); }
        catch (SqlError e) { throw new InvalidOperationException($"Script statement failed: {e.Message}\n{string.Join(" ", st.Select(x => x.Emit()))}"); }
        finally { Leave(s); }
      }
    }
  }

  static bool IsProcDef(List<Tok> t)
  {
    int i = t[0].Is("CREATE") || t[0].Is("ALTER") ? 1 : -1;
    if (i < 0 || t.Count < 3) return false;
    if (t[1].Is("OR")) i = 3;
    return i < t.Count && (t[i].Is("PROC") || t[i].Is("PROCEDURE"));
  }

  void DefineProc(List<Tok> t)
  {
    int i = t.FindIndex(x => x.Is("PROC") || x.Is("PROCEDURE")) + 1;
    if (t[i + 1].Is(".")) i += 2;
    string name = t[i++].S;
    var ps = new List<ProcParam>();
    while (i < t.Count && !t[i].Is("AS"))
    {
      if (t[i].K != TK.Param) { i++; continue; }
      string pn = t[i++].S; string type = "";
      if (i < t.Count && t[i].Is("AS")) i++;
      if (i < t.Count && t[i].IsName) { type = t[i++].S; if (i < t.Count && t[i].Is("(")) { int e = Sql.Match(t, i); type += string.Concat(t.GetRange(i, e - i + 1).Select(x => x.S)); i = e + 1; } }
      List<Tok>? def = null;
      if (i < t.Count && t[i].Is("="))
      {
        def = new(); i++;
        while (i < t.Count && !t[i].Is(",") && !t[i].Is("AS") && !t[i].Is("OUTPUT") && !t[i].Is("OUT") && !t[i].Is("READONLY") && !t[i].Is(")")) def.Add(t[i++]);
      }
      ps.Add(new(pn, SqlT.Parse(type), def));
    }
    // Redefining a name replaces the procedure silently, even for a plain CREATE, where SQL Server
    // reports that the object already exists.
    procs[name] = new(name, ps, Sql.Split(t.Skip(i + 1).ToList()));
  }

  // ---- requests ----
  public void Batch(Session s, string sql, Out w)
  {
    var vars = new Dictionary<string, object?>(IC);
    // An error ends the whole batch here, while SQL Server goes on after statement-level errors
    // such as a constraint violation.
    Guard(s, w, 0xFD, () =>
    {
      var t = Sql.Tokenize(sql);
      if (t.Count > 0 && IsProcDef(t)) { DefineProc(t); return; }
      foreach (var st in Sql.Split(t)) if (!Stmt(s, st, vars, w, false)) break;
    });
    w.EndBatch();
  }

  public void Rpc(Session s, string name, List<(string Name, object? Value)> args, Out w, bool more)
  {
    Guard(s, w, 0xFE, () =>
    {
      if (name.Equals("sp_executesql", OrdinalIgnoreCase))
      {
        var vars = new Dictionary<string, object?>(IC);
        foreach (var a in args.Skip(2)) vars[a.Name.TrimStart('@')] = a.Value;
        var saved = s.NoCount;
        try { foreach (var st in Sql.Split(Sql.Tokenize(args[0].Value as string ?? ""))) if (!Stmt(s, st, vars, w, true)) break; }
        finally { s.NoCount = saved; }
        w.Done(0xFE, 0, 0, 0);
      }
      else Call(s, Sql.Tokenize(name).Where(x => x.IsName).Last().S, args.Select(a => ((string?)(a.Name.Length > 0 ? a.Name : null), a.Value)).ToList(), w);
    });
    w.EndRpc(more);
  }

  public void Tm(Session s, int kind, string? name, bool beginNew, Out w)
  {
    Guard(s, w, 0xFD, () => { TranOp(s, kind, name, w); if (beginNew) TranOp(s, 5, null, w); });
    w.EndBatch();
  }

  void Guard(Session s, Out w, byte doneTok, Action a)
  {
    try { Enter(s); a(); }
    catch (SqlError e) { w.Error(e.Number, e.Class, e.Message); w.Done(doneTok, Out.DoneError, 0, 0); }
    catch (Exception e) { w.Error(50000, 16, "stand-in: " + e.Message); w.Done(doneTok, Out.DoneError, 0, 0); }
    finally { Leave(s); }
  }

  void Call(Session s, string name, List<(string? Name, object? Value)> args, Out w)
  {
    if (!procs.TryGetValue(name, out var p)) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
    var vars = new Dictionary<string, object?>(IC);
    int pos = 0;
    foreach (var (an, av) in args)
    {
      ProcParam? pp = an == null ? (pos < p.Params.Count ? p.Params[pos++] : null) : p.Params.FirstOrDefault(x => x.Name.Equals(an.TrimStart('@'), OrdinalIgnoreCase));
      if (pp == null) throw new SqlError(8145, an == null ? $"Procedure or function {name} has too many arguments specified." : $"{an} is not a parameter for procedure {name}.");
      vars[pp.Name] = Coerce(av, pp.Type);
    }
    foreach (var pp in p.Params.Where(x => !vars.ContainsKey(x.Name)))
      vars[pp.Name] = pp.Default != null ? Coerce(Sql.Literal(pp.Default, vars), pp.Type)
        : throw new SqlError(201, $"Procedure or function '{name}' expects parameter '@{pp.Name}', which was not supplied.");
    var saved = s.NoCount;
    try { foreach (var st in p.Body) if (!Stmt(s, st, vars, w, true)) break; }
    finally { s.NoCount = saved; }
    // The return status is always 0 because the value after RETURN is never evaluated; SQL Server
    // sends the value that was returned.
    w.ReturnStatus(0);
    w.Done(0xFE, Out.DoneMore, 0, 0);
  }

  /// <summary>Runs one statement; false means RETURN.</summary>
  bool Stmt(Session s, List<Tok> t, Dictionary<string, object?> vars, Out w, bool inProc)
  {
    var f = t[0];
    string? second = t.Count > 1 ? t[1].S.ToUpperInvariant() : null;
    if (f.Is("SET") && t.Count > 1 && t[1].K == TK.Word) { if (second == "NOCOUNT") s.NoCount = t[2].Is("ON"); return true; } // other SET options: ignored
    if (f.Is("EXEC") || f.Is("EXECUTE")) { Exec(s, t, vars, w); return true; }
    if (f.Is("RETURN")) return false;
    if (f.Is("PRINT") || f.Is("USE") || f.Is("GO")) return true;
    if (f.Is("BEGIN") || f.Is("COMMIT") || f.Is("ROLLBACK") || f.Is("SAVE")) { Tran(s, t, w); return true; }
    if (f.Is("CREATE") && second == "TABLE") { CreateTable(t); return true; }
    if (f.Is("CREATE") && t.Any(x => x.Is("INDEX"))) { CreateIndex(t); return true; }
    if (f.Is("ALTER") && second == "TABLE") { AlterTable(t); return true; }
    if (f.Is("DROP"))
    {
      // Dropping a procedure or table that does not exist passes silently; SQL Server raises error
      // 3701 unless IF EXISTS is given.
      if (second is "PROC" or "PROCEDURE") procs.Remove(t.Last().S);
      else if (second == "TABLE") { tables.Remove(t.Last().S); Sqlite("DROP TABLE IF EXISTS \"" + t.Last().S + "\""); }
      return true;
    }
    if (!(f.Is("SELECT") || f.Is("MERGE") || f.Is("INSERT") || f.Is("UPDATE") || f.Is("DELETE") || f.Is("WITH")))
      throw new SqlError(50000, $"stand-in: unsupported statement '{string.Join(" ", t.Take(6).Select(x => x.S))}'");
    Dml(s, t, vars, w, inProc);
    return true;
  }

  void Exec(Session s, List<Tok> t, Dictionary<string, object?> vars, Out w)
  {
    int i = 1;
    if (t.Count > 2 && t[1].K == TK.Param && t[2].Is("=")) i = 3;
    while (i + 1 < t.Count && t[i + 1].Is(".")) i += 2;
    string name = t[i].S;
    var args = new List<(string?, object?)>();
    if (i + 1 < t.Count)
      foreach (var a in Sql.Args(t.Skip(i + 1).ToList()))
      {
        // OUTPUT markers are dropped, so output parameter values never reach the caller as they
        // would from SQL Server.
        var x = a.Where(k => !k.Is("OUTPUT") && !k.Is("OUT")).ToList();
        if (x.Count == 0) continue;
        if (x.Count > 1 && x[0].K == TK.Param && x[1].Is("=")) { if (!x[2].Is("DEFAULT")) args.Add((x[0].S, Sql.Literal(x.Skip(2).ToList(), vars))); }
        else args.Add((null, Sql.Literal(x, vars)));
      }
    Call(s, name, args, w);
  }

  void Tran(Session s, List<Tok> t, Out w) =>
    TranOp(s, t[0].Is("BEGIN") ? 5 : t[0].Is("COMMIT") ? 7 : t[0].Is("SAVE") ? 9 : 8,
      t.Skip(1).FirstOrDefault(x => x.IsName && !x.Is("TRAN") && !x.Is("TRANSACTION") && !x.Is("WORK"))?.S, w);

  /// <summary>5 begin, 7 commit, 8 rollback (to a savepoint when named), 9 save; ENVCHANGE as the client expects.</summary>
  void TranOp(Session s, int kind, string? name, Out w)
  {
    if (kind == 5) { if (s.TranCount++ == 0) { Sqlite("BEGIN"); s.TranId = ++tranIds; w.EnvTran(8, s.TranId); } return; }
    // ROLLBACK with no open transaction also gets 3902 here, where SQL Server uses 3903.
    if (s.TranCount == 0) throw new SqlError(3902, "The transaction request has no corresponding BEGIN TRANSACTION.");
    if (kind == 9) { Sqlite($"SAVEPOINT \"{name}\""); s.Savepoints.Add(name!); }
    else if (kind == 8 && name is { Length: > 0 } && s.Savepoints.Contains(name)) Sqlite($"ROLLBACK TO \"{name}\"");
    else if (kind == 7 && --s.TranCount > 0) { }
    else { s.TranCount = 0; Sqlite(kind == 7 ? "COMMIT" : "ROLLBACK"); s.Savepoints.Clear(); w.EnvTran((byte)(kind == 7 ? 9 : 10), s.TranId); }
  }

  void Sqlite(string sql) { using var c = db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

  SqliteCommand Command(List<Tok> t, Dictionary<string, object?> vars)
  {
    var c = db.CreateCommand();
    c.CommandText = Sql.Translate(t, v => v switch { "@@VERSION" => "'SQL Server stand-in'", _ => null });
    foreach (var p in t.Where(x => x.K == TK.Param).Select(x => x.S.ToLowerInvariant()).Distinct())
    {
      if (!vars.TryGetValue(p, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"@{p}\".");
      c.Parameters.AddWithValue("@" + p, ToDb(v));
    }
    return c;
  }

  void Dml(Session s, List<Tok> t, Dictionary<string, object?> vars, Out w, bool inProc)
  {
    ushort cmd = (ushort)(t[0].Is("INSERT") || t[0].Is("MERGE") ? 0xC3 : t[0].Is("UPDATE") ? 0xC5 : t[0].Is("DELETE") ? 0xC4 : 0xC1);
    ushort st = (ushort)(Out.DoneMore | (s.NoCount ? 0 : Out.DoneCount));
    List<(string, SqlT)>? cols = null; var rows = new List<object?[]>(); long affected = 0;
    foreach (var one in t[0].Is("MERGE") ? Sql.MergeToInserts(t) : new() { t })
    {
      var (c, r, a) = Query(one, vars);
      cols ??= c; if (c != null) rows.AddRange(r); affected += a;
    }
    if (cols != null) { w.ResultSet(cols, rows); affected = rows.Count; }
    w.Done((byte)(inProc ? 0xFF : 0xFD), st, cmd, affected);
  }

  (List<(string, SqlT)>?, List<object?[]>, long) Query(List<Tok> t, Dictionary<string, object?> vars)
  {
    var t2 = Sql.Output(t, out var ret);
    List<SqlT?>? hints = null;
    if (ret != null)
    {
      var target = Sql.Aliases(t).Values.FirstOrDefault();
      hints = Sql.Args(ret).Select(a => a.Count == 1 && a[0].IsName ? ColType(target, a[0].S) : null).ToList();
    }
    else if (t[0].Is("SELECT")) hints = Sql.SelectHints(t, ColType);
    using var c = Command(t2, vars);
    var rows = new List<object?[]>();
    try
    {
      using var r = c.ExecuteReader();
      if (r.FieldCount == 0) { r.Close(); return (null, rows, Math.Max(0, r.RecordsAffected)); }
      int n = r.FieldCount;
      var decl = new string?[n];
      for (int i = 0; i < n; i++) try { decl[i] = r.GetDataTypeName(i); } catch { }
      while (r.Read()) { var a = new object?[n]; for (int i = 0; i < n; i++) a[i] = r.IsDBNull(i) ? null : r.GetValue(i); rows.Add(a); }
      var cols = new List<(string, SqlT)>();
      for (int i = 0; i < n; i++)
      {
        var h = hints != null && i < hints.Count ? hints[i] : null;
        h ??= decl[i] is "INTEGER" or "REAL" or "TEXT" or "BLOB" ? null : SqlT.Parse(decl[i]);
        h ??= Infer(rows, i);
        cols.Add((r.GetName(i), h));
      }
      return (cols, rows, rows.Count);
    }
    catch (SqliteException e) { throw Map(e, t); }
  }

  static SqlError Map(SqliteException e, List<Tok> t)
  {
    // Constraint names in these messages are made up from the first table named, not the declared
    // names that SQL Server would report.
    var tb = Sql.Aliases(t).Values.FirstOrDefault() ?? "?";
    return e.SqliteExtendedErrorCode switch
    {
      1555 => new SqlError(2627, $"Violation of PRIMARY KEY constraint 'PK_{tb}'. Cannot insert duplicate key in object 'dbo.{tb}'. ({e.Message})", 14),
      2067 => new SqlError(2627, $"Violation of UNIQUE KEY constraint 'UQ_{tb}'. Cannot insert duplicate key in object 'dbo.{tb}'. ({e.Message})", 14),
      1299 => new SqlError(515, $"Cannot insert the value NULL into column; column does not allow nulls. ({e.Message})"),
      787 => new SqlError(547, $"The statement conflicted with a FOREIGN KEY constraint. ({e.Message})"),
      275 => new SqlError(547, $"The statement conflicted with a CHECK constraint. ({e.Message})"),
      _ => new SqlError(e.SqliteErrorCode == 1 ? 102 : 50000, $"stand-in: {e.Message}", 15)
    };
  }

  SqlT? ColType(string? table, string col)
  {
    if (table == null || !tables.TryGetValue(table, out var td)) return null;
    var c = td.Cols.FirstOrDefault(x => x.Name.Equals(col, OrdinalIgnoreCase));
    return c == null ? null : SqlT.Parse(c.Type);
  }

  static SqlT Infer(List<object?[]> rows, int i)
  {
    var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
    if (vals.Count == 0) return new('s', 4000);
    if (vals.All(v => v is long)) return vals.All(v => (long)v! is >= int.MinValue and <= int.MaxValue) ? new('i', 4) : new('i', 8);
    if (vals.All(v => v is long or double)) return new('f', 8);
    if (vals.All(v => v is byte[])) return new('x', int.MaxValue);
    return new('s', 4000);
  }

  public static string Fmt(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv);

  /// <summary>
  /// Decimals become doubles, so exact decimal values can lose digits, and a DateTimeOffset loses
  /// its offset; SQL Server keeps both.
  /// </summary>
  static object ToDb(object? v) => v switch
  {
    null => DBNull.Value, bool b => b ? 1L : 0L, decimal m => (double)m, float x => (double)x,
    DateTime d => Fmt(d), DateTimeOffset o => Fmt(o.DateTime), Guid g => g.ToString().ToUpperInvariant(), TimeSpan ts => ts.ToString(),
    int x => (long)x, short x => (long)x, byte x => (long)x, _ => v
  };

  static object? Coerce(object? v, SqlT? t)
  {
    if (v == null || t == null) return v;
    try
    {
      switch (t.K)
      {
        case 'i': return v is string s0 ? (s0.Trim() == "" ? 0L : long.Parse(s0.Trim(), Inv)) : Convert.ToInt64(v, Inv);
        // Strings other than 1, true, 0 or false also become 0 here, where SQL Server fails the
        // conversion.
        case 'b': return v is string s1 ? (s1.Trim() is "1" || s1.Trim().Equals("true", OrdinalIgnoreCase) ? 1L : 0L) : Convert.ToInt64(v, Inv) != 0 ? 1L : 0L;
        case 'f': case 'd': return v is string s2 ? (s2.Trim() == "" ? 0.0 : double.Parse(s2, Inv)) : Convert.ToDouble(v, Inv);
        case 't': case '2': case 'D': return v is DateTime d ? d : v is DateTimeOffset o ? o.DateTime : DateTime.Parse(Convert.ToString(v, Inv)!, Inv);
        case 's':
          var s = v is DateTime dt ? Fmt(dt) : Convert.ToString(v, Inv)!;
          return t.Size > 0 && s.Length > t.Size ? s[..t.Size] : s;
        default: return v;
      }
    }
    catch (FormatException) { throw new SqlError(8114, $"Error converting data type to {t.K}."); }
  }

  // ---- DDL ----
  void CreateTable(List<Tok> t)
  {
    int i = 2; if (t[i + 1].Is(".")) i += 2;
    var td = new TableDef { Name = t[i].S };
    int open = i + 1, close = Sql.Match(t, open);
    foreach (var d in Sql.Args(t.GetRange(open + 1, close - open - 1)))
    {
      if (d.Count == 0) continue;
      int j = 0; if (d[0].Is("CONSTRAINT")) j = 2;
      if (d[j].Is("PRIMARY") || d[j].Is("UNIQUE")) Constraint(td, d, j);
      else if (!(d[j].Is("FOREIGN") || d[j].Is("CHECK") || d[j].Is("INDEX"))) td.Cols.Add(Column(d));
    }
    tables[td.Name] = td;
    foreach (var sql in Ddl(td)) Sqlite(sql);
  }

  static void Constraint(TableDef td, List<Tok> d, int j)
  {
    bool pk = d[j].Is("PRIMARY");
    int o = d.FindIndex(x => x.Is("(")); if (o < 0) return;
    var cols = Sql.Args(d.GetRange(o + 1, Sql.Match(d, o) - o - 1)).Select(a => a[0].S).ToList();
    var c = cols.Count == 1 ? td.Cols.FirstOrDefault(x => x.Name.Equals(cols[0], OrdinalIgnoreCase)) : null;
    if (c != null) { if (pk) c.Pk = true; else c.Unique = true; }
    else td.Cons.Add((pk ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(x => $"\"{x}\"")) + ")");
  }

  static ColDef Column(List<Tok> d)
  {
    var c = new ColDef { Name = d[0].S };
    int i = 1;
    if (i < d.Count && d[i].IsName && !d[i].Is("IDENTITY"))
    {
      c.Type = d[i++].S.ToUpperInvariant();
      if (i < d.Count && d[i].Is("(")) { int e = Sql.Match(d, i); c.Type += string.Concat(d.GetRange(i, e - i + 1).Select(x => x.Is("max") ? "2147483647" : x.S)); i = e + 1; }
    }
    for (; i < d.Count; i++)
    {
      var k = d[i];
      // IDENTITY seed and increment are skipped, so numbering starts at 1 and steps by 1 whatever
      // is declared.
      if (k.Is("IDENTITY")) { c.Identity = true; if (i + 1 < d.Count && d[i + 1].Is("(")) i = Sql.Match(d, i + 1); }
      else if (k.Is("NOT") && i + 1 < d.Count && d[i + 1].Is("NULL")) { c.NotNull = true; i++; }
      else if (k.Is("PRIMARY")) c.Pk = true;
      else if (k.Is("UNIQUE")) c.Unique = true;
      else if (k.Is("CONSTRAINT") || k.Is("COLLATE")) i++;
      else if (k.Is("DEFAULT")) c.Default = DefaultExpr(d, ref i);
      else if ((k.Is("CHECK") || k.Is("REFERENCES")) && i + 1 < d.Count)
      {
        int p = d.FindIndex(i, x => x.Is("(")); if (p >= 0 && p <= i + 4) i = Sql.Match(d, p);
      }
    }
    return c;
  }

  static string DefaultExpr(List<Tok> d, ref int i)
  {
    int st = ++i;
    if (d[i].Is("(")) i = Sql.Match(d, i);
    else if (d[i].Is("-") || (i + 1 < d.Count && d[i + 1].Is("("))) { i++; if (d[i].Is("(")) i = Sql.Match(d, i); }
    return "(" + Sql.Translate(d.GetRange(st, i - st + 1), _ => null) + ")";
  }

  static string ColSql(ColDef c) => c.Identity && c.Pk ? $"\"{c.Name}\" INTEGER PRIMARY KEY AUTOINCREMENT"
    : $"\"{c.Name}\" {c.Type}" + (SqlT.Parse(c.Type)?.K is 's' or 'g' ? " COLLATE NOCASE" : "") + (c.NotNull && !c.Identity ? " NOT NULL" : "")
      + (c.Pk ? " PRIMARY KEY" : "") + (c.Unique ? " UNIQUE" : "") + (c.Default != null ? " DEFAULT " + c.Default : "");

  /// <summary>SQLite DDL for a table; an IDENTITY column that is not the primary key is filled by a trigger.</summary>
  static IEnumerable<string> Ddl(TableDef td)
  {
    yield return $"CREATE TABLE \"{td.Name}\" ({string.Join(", ", td.Cols.Select(ColSql).Concat(td.Cons))})";
    // Values come from MAX + 1, so a number freed by deleting the top row is reused, and explicit
    // values are accepted without IDENTITY_INSERT; SQL Server does neither.
    foreach (var c in td.Cols.Where(c => c.Identity && !c.Pk))
      yield return $"DROP TRIGGER IF EXISTS \"{td.Name}_{c.Name}_id\"; CREATE TRIGGER \"{td.Name}_{c.Name}_id\" AFTER INSERT ON \"{td.Name}\" WHEN NEW.\"{c.Name}\" IS NULL BEGIN " +
        $"UPDATE \"{td.Name}\" SET \"{c.Name}\" = (SELECT IFNULL(MAX(\"{c.Name}\"), 0) + 1 FROM \"{td.Name}\") WHERE rowid = NEW.rowid; END";
  }

  void AlterTable(List<Tok> t)
  {
    int i = 2; if (t[i + 1].Is(".")) i += 2;
    if (!tables.TryGetValue(t[i].S, out var td)) throw new SqlError(4902, $"Cannot find the object \"{t[i].S}\".");
    int add = t.FindIndex(x => x.Is("ADD")); if (add < 0) return; // CHECK CONSTRAINT, NOCHECK, ...
    var d = t.Skip(add + 1).ToList(); int j = d[0].Is("CONSTRAINT") ? 2 : 0;
    if (d[j].Is("DEFAULT")) { int k = j; var e = DefaultExpr(d, ref k); td.Cols.First(c => c.Name.Equals(d[k + 2].S, OrdinalIgnoreCase)).Default = e; }
    else if (d[j].Is("PRIMARY") || d[j].Is("UNIQUE")) Constraint(td, d, j);
    else if (d[j].Is("FOREIGN") || d[j].Is("CHECK")) return;
    else { var c = Column(d); td.Cols.Add(c); Sqlite($"ALTER TABLE \"{td.Name}\" ADD COLUMN {ColSql(c)}"); return; }
    Sqlite($"ALTER TABLE \"{td.Name}\" RENAME TO \"{td.Name}__old\"");
    foreach (var sql in Ddl(td)) Sqlite(sql);
    Sqlite($"INSERT INTO \"{td.Name}\" SELECT * FROM \"{td.Name}__old\"; DROP TABLE \"{td.Name}__old\"");
  }

  void CreateIndex(List<Tok> t)
  {
    bool uq = t.Any(x => x.Is("UNIQUE"));
    int ix = t.FindIndex(x => x.Is("INDEX")), on = t.FindIndex(x => x.Is("ON"));
    int tb = on + 1; if (t[tb + 1].Is(".")) tb += 2;
    int o = tb + 1, e = Sql.Match(t, o);
    var cols = Sql.Args(t.GetRange(o + 1, e - o - 1)).Select(a => $"\"{a[0].S}\"" + (a.Count > 1 && a[1].Is("DESC") ? " DESC" : ""));
    Sqlite($"CREATE {(uq ? "UNIQUE " : "")}INDEX \"{t[ix + 1].S}\" ON \"{t[tb].S}\" ({string.Join(", ", cols)})");
  }
}
