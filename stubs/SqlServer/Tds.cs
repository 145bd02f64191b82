// Stand-in for SQL Server used for development and tests: the TDS listener, message framing,
// login, request decoding and the token stream writer.
using static System.Buffers.Binary.BinaryPrimitives;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Accepts TDS connections on the loopback address after running a setup script on the engine, and
/// serves each client on its own thread. Read joins a message's packets, and Serve dispatches the
/// message by type to prelogin, login, batch, RPC, transaction or attention handling. An Out builds
/// each reply token stream, and Send splits it into packets. A new packet size takes effect only
/// after the login reply has gone out at the old size.
/// </summary>
public sealed class TdsServer : IDisposable
{
  readonly TcpListener listener;
  readonly Engine engine = new();
  readonly List<TcpClient> clients = new();
  volatile bool stopped;

  public int Port { get; }

  TdsServer(int port)
  {
    listener = new TcpListener(IPAddress.Loopback, port);
    listener.Start();
    Port = ((IPEndPoint)listener.LocalEndpoint).Port;
  }

  public static TdsServer Start(int port, string scriptPath)
  {
    var srv = new TdsServer(port);
    try { srv.engine.RunScript(File.ReadAllText(scriptPath)); }
    catch { srv.Dispose(); throw; }
    new Thread(srv.AcceptLoop) { IsBackground = true, Name = "tds-accept" }.Start();
    return srv;
  }

  void AcceptLoop()
  {
    while (!stopped)
    {
      TcpClient c;
      try { c = listener.AcceptTcpClient(); } catch { return; }
      c.NoDelay = true;
      lock (clients) clients.Add(c);
      new Thread(() => Serve(c)) { IsBackground = true, Name = "tds-session" }.Start();
    }
  }

  public void Dispose()
  {
    stopped = true;
    try { listener.Stop(); } catch { }
    lock (clients) foreach (var c in clients) try { c.Close(); } catch { }
    engine.Dispose();
  }

  void Serve(TcpClient c)
  {
    var s = new Session();
    int packetSize = 4096;
    try
    {
      var ns = c.GetStream();
      while (!stopped)
      {
        var msg = Read(ns);
        if (msg == null) break;
        var (type, status, b) = msg.Value;
        var w = new Out(packetSize);
        if ((status & 0x18) != 0) { s.NoCount = false; engine.Close(s); } // reset connection
        switch (type)
        {
          case 0x12: PreloginReply(w); break;
          case 0x10:
            int ps = (int)ReadUInt32LittleEndian(b.AsSpan(8));
            ps = ps is >= 512 and <= 32767 ? ps : 4096;
            LoginReply(w, b, ps);
            w.Send(ns);
            packetSize = ps;
            continue;
          case 0x01:
            int h = Headers(b);
            engine.Batch(s, Encoding.Unicode.GetString(b, h, b.Length - h), w);
            break;
          case 0x03: Rpc(s, b, w); break;
          case 0x0E:
            {
              int p = Headers(b); int kind = ReadUInt16LittleEndian(b.AsSpan(p)); p += 2;
              if (kind == 5) p++;
              string? name = p < b.Length ? BVarChar(b, ref p) : null;
              bool beginNew = kind is 7 or 8 && p < b.Length && (b[p++] & 1) != 0;
              engine.Tm(s, kind, name, beginNew, w);
              break;
            }
          case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
          default: w.Error(50000, 16, $"stand-in: unsupported message type {type}"); w.Done(0xFD, Out.DoneError, 0, 0); break;
        }
        w.Send(ns);
      }
    }
    catch (Exception e) when (e is not (IOException or SocketException or ObjectDisposedException)) { Console.Error.WriteLine("stand-in session error: " + e); }
    catch { }
    finally
    {
      try { engine.Close(s); } catch { }
      lock (clients) clients.Remove(c);
      c.Dispose();
    }
  }

  static (byte, byte, byte[])? Read(Stream s)
  {
    var hdr = new byte[8]; var body = new MemoryStream(); byte type = 0, status = 0;
    do
    {
      if (!Fill(s, hdr)) return null;
      type = hdr[0]; status |= hdr[1];
      var chunk = new byte[ReadUInt16BigEndian(hdr.AsSpan(2)) - 8];
      if (!Fill(s, chunk)) return null;
      body.Write(chunk);
    } while ((status & 1) == 0);
    return (type, status, body.ToArray());
  }

  static bool Fill(Stream s, byte[] buf)
  {
    int n = 0;
    while (n < buf.Length) { int r = s.Read(buf, n, buf.Length - n); if (r <= 0) return false; n += r; }
    return true;
  }

  static int Headers(byte[] b) => b.Length >= 4 ? (int)ReadUInt32LittleEndian(b) : 0;

  static string BVarChar(byte[] b, ref int p) { int n = b[p++]; var s = Encoding.Unicode.GetString(b, p, n * 2); p += n * 2; return s; }

  static void PreloginReply(Out w)
  {
    // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator
    var opts = new (byte tok, byte[] data)[] { (0, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
    int off = opts.Length * 5 + 1;
    foreach (var (tok, data) in opts) { w.U8(tok); w.U16BE((ushort)off); w.U16BE((ushort)data.Length); off += data.Length; }
    w.U8(0xFF);
    foreach (var (_, data) in opts) w.Bytes(data);
  }

  /// <summary>
  /// Any login is accepted with no check of user name, password or whether the requested database
  /// exists, while SQL Server rejects a login that fails these checks.
  /// </summary>
  static void LoginReply(Out w, byte[] b, int packetSize)
  {
    int dbOff = ReadUInt16LittleEndian(b.AsSpan(68)), dbLen = ReadUInt16LittleEndian(b.AsSpan(70));
    string db = dbLen > 0 ? Encoding.Unicode.GetString(b, dbOff, dbLen * 2) : "master";
    w.EnvString(1, db, "master");
    w.U8(0xE3); w.U16(8); w.U8(7); w.U8(5); w.Bytes(Out.Collation); w.U8(0);
    w.EnvString(2, "us_english", "");
    const string prog = "Microsoft SQL Server";
    w.U8(0xAD); w.U16((ushort)(1 + 4 + 1 + prog.Length * 2 + 4)); w.U8(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(prog); w.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
    w.EnvString(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
    w.Done(0xFD, 0, 0, 0);
  }

  void Rpc(Session s, byte[] b, Out w)
  {
    int p = Headers(b);
    while (p < b.Length)
    {
      ushort nl = ReadUInt16LittleEndian(b.AsSpan(p)); p += 2;
      string name;
      if (nl == 0xFFFF) { int id = ReadUInt16LittleEndian(b.AsSpan(p)); p += 2; name = id == 10 ? "sp_executesql" : "sp_procid_" + id; }
      else { name = Encoding.Unicode.GetString(b, p, nl * 2); p += nl * 2; }
      p += 2; // option flags
      var args = new List<(string, object?)>();
      string? err = null;
      while (p < b.Length && b[p] != 0xFF && b[p] != 0xFE && b[p] != 0x80)
      {
        string pn = BVarChar(b, ref p); p++; // status flags
        try { args.Add((pn, Value(b, ref p))); } catch (NotSupportedException e) { err = e.Message; p = b.Length; }
      }
      bool more = p < b.Length;
      if (more) p++;
      if (err != null) { w.Error(50000, 16, err); w.Done(0xFE, Out.DoneError, 0, 0); w.EndRpc(false); return; }
      engine.Rpc(s, name, args, w, more);
    }
  }

  static object? Value(byte[] b, ref int p)
  {
    byte ty = b[p++];
    int Fixed() => ty switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x3A or 0x7A => 4, 0x7F or 0x3E or 0x3D or 0x3C => 8, 0x1F => 0, _ => -1 };
    int len, scale = 0; byte baseTy = ty;
    int f = Fixed();
    if (f >= 0) len = f;
    else switch (ty)
      {
        case 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24: p++; len = b[p++]; break;
        case 0x6A or 0x6C: p += 2; scale = b[p++]; len = b[p++]; break;
        case 0x28: len = b[p++]; break;
        case 0x29 or 0x2A: scale = b[p++]; len = b[p++]; break;
        case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD:
          {
            ushort max = ReadUInt16LittleEndian(b.AsSpan(p)); p += 2;
            if (ty is not (0xA5 or 0xAD)) p += 5;
            byte[]? data;
            if (max == 0xFFFF) data = Plp(b, ref p);
            else { int n = ReadUInt16LittleEndian(b.AsSpan(p)); p += 2; data = n == 0xFFFF ? null : b.AsSpan(p, n).ToArray(); if (data != null) p += n; }
            if (data == null) return null;
            return ty switch { 0xE7 or 0xEF => Encoding.Unicode.GetString(data), 0xA7 or 0xAF => Encoding.Latin1.GetString(data), _ => data };
          }
        // Parameter types not listed above, such as datetimeoffset or table-valued parameters,
        // make the whole RPC fail here, while SQL Server accepts them.
        default: throw new NotSupportedException($"stand-in: parameter type 0x{ty:X2} is not supported");
      }
    if (len == 0) return null;
    var v = b.AsSpan(p, len); p += len;
    switch (baseTy)
    {
      case 0x30 or 0x34 or 0x38 or 0x7F or 0x26:
        return len switch { 1 => (long)v[0], 2 => ReadInt16LittleEndian(v), 4 => ReadInt32LittleEndian(v), _ => ReadInt64LittleEndian(v) };
      case 0x32 or 0x68: return v[0] != 0;
      case 0x3B or 0x3E or 0x6D: return len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
      case 0x3C or 0x7A or 0x6E:
        return len == 4 ? ReadInt32LittleEndian(v) / 10000m : (((long)ReadInt32LittleEndian(v) << 32) | ReadUInt32LittleEndian(v[4..])) / 10000m;
      case 0x3D or 0x3A or 0x6F:
        if (len == 4) return new DateTime(1900, 1, 1).AddDays(ReadUInt16LittleEndian(v)).AddMinutes(ReadUInt16LittleEndian(v[2..]));
        return new DateTime(1900, 1, 1).AddDays(ReadInt32LittleEndian(v)).AddTicks((long)Math.Round(ReadUInt32LittleEndian(v[4..]) * 10000000.0 / 300));
      case 0x24: return new Guid(v);
      case 0x6A or 0x6C:
        {
          var mag = new BigInteger(v[1..], isUnsigned: true);
          var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
          return v[0] == 1 ? d : -d;
        }
      case 0x28: return new DateTime(1, 1, 1).AddDays(Int(v[..3]));
      case 0x29: return new TimeSpan(Int(v) * Pow10(7 - scale));
      default: return new DateTime(1, 1, 1).AddDays(Int(v[(len - 3)..])).AddTicks(Int(v[..(len - 3)]) * Pow10(7 - scale));
    }
  }

  static long Int(ReadOnlySpan<byte> v) { long r = 0; for (int i = v.Length - 1; i >= 0; i--) r = (r << 8) | v[i]; return r; }
  static long Pow10(int n) { long r = 1; while (n-- > 0) r *= 10; return r; }

  static byte[]? Plp(byte[] b, ref int p)
  {
    ulong total = ReadUInt64LittleEndian(b.AsSpan(p)); p += 8;
    if (total == ulong.MaxValue) return null;
    var ms = new MemoryStream();
    while (true) { int n = (int)ReadUInt32LittleEndian(b.AsSpan(p)); p += 4; if (n == 0) break; ms.Write(b, p, n); p += n; }
    return ms.ToArray();
  }
}

/// <summary>Builds one reply message (token stream) and sends it as TDS packets.</summary>
sealed class Out(int packetSize)
{
  public const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10;
  public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
  static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
  readonly MemoryStream ms = new();
  long lastDone = -1, lastDoneEnd = -1; byte lastTok;

  public void U8(byte v) => ms.WriteByte(v);
  public void U16(ushort v) { Span<byte> s = stackalloc byte[2]; WriteUInt16LittleEndian(s, v); ms.Write(s); }
  public void U16BE(ushort v) { Span<byte> s = stackalloc byte[2]; WriteUInt16BigEndian(s, v); ms.Write(s); }
  public void U32(uint v) { Span<byte> s = stackalloc byte[4]; WriteUInt32LittleEndian(s, v); ms.Write(s); }
  public void I64(long v) { Span<byte> s = stackalloc byte[8]; WriteInt64LittleEndian(s, v); ms.Write(s); }
  public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
  public void BVarChar(string s) { U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
  void UsVarChar(string s) { U16((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

  public void EnvString(byte type, string nv, string ov) { U8(0xE3); U16((ushort)(3 + 2 * (nv.Length + ov.Length))); U8(type); BVarChar(nv); BVarChar(ov); }

  /// <summary>Transaction ENVCHANGE: 8 begin (new = descriptor), 9 commit / 10 rollback (old = descriptor).</summary>
  public void EnvTran(byte type, long id)
  {
    U8(0xE3); U16(11); U8(type);
    if (type == 8) { U8(8); I64(id); U8(0); } else { U8(0); U8(8); I64(id); }
  }

  public void Done(byte tok, ushort status, ushort cmd, long rows)
  {
    U8(tok); lastTok = tok; lastDone = ms.Position; U16(status); U16(cmd); I64(rows); lastDoneEnd = ms.Position;
  }

  void SetMore(bool more)
  {
    var buf = ms.GetBuffer();
    buf[lastDone] = (byte)(more ? buf[lastDone] | 1 : buf[lastDone] & ~1);
  }

  public void EndBatch() { if (lastDoneEnd == ms.Length && lastTok == 0xFD) SetMore(false); else Done(0xFD, 0, 0, 0); }
  public void EndRpc(bool more) { if (!(lastDoneEnd == ms.Length && lastTok == 0xFE)) Done(0xFE, 0, 0, 0); SetMore(more); }

  public void ReturnStatus(int v) { U8(0x79); U32((uint)v); }

  public void Error(int number, byte cls, string msg)
  {
    const string server = "127.0.0.1";
    if (msg.Length > 2000) msg = msg[..2000];
    U8(0xAA); U16((ushort)(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4));
    U32((uint)number); U8(1); U8(cls); UsVarChar(msg); BVarChar(server); U8(0); U32(1);
  }

  public void ResultSet(List<(string Name, SqlT T)> cols, List<object?[]> rows)
  {
    for (int i = 0; i < cols.Count; i++)
      if (cols[i].T.K is 's' or 'x' && cols[i].T.Size <= 4000 && rows.Any(r => r[i] is string s && s.Length > 4000 || r[i] is byte[] b && b.Length > 8000))
        cols[i] = (cols[i].Name, cols[i].T with { Size = int.MaxValue });
    U8(0x81); U16((ushort)cols.Count);
    foreach (var (name, t) in cols)
    {
      // Every column is declared nullable, while SQL Server marks NOT NULL columns as not
      // nullable.
      U32(0); U16(1); // user type, flags: nullable
      switch (t.K)
      {
        case 'i': U8(0x26); U8((byte)t.Size); break;
        case 'b': U8(0x68); U8(1); break;
        case 'f': U8(0x6D); U8((byte)t.Size); break;
        case 'd': U8(0x6A); U8(DecLen(t.Prec)); U8(t.Prec); U8(t.Scale); break;
        case 't': U8(0x6F); U8(8); break;
        case '2': U8(0x2A); U8(t.Scale); break;
        case 'D': U8(0x28); break;
        case 'g': U8(0x24); U8(16); break;
        case 'x': U8(0xA5); U16(t.Size > 8000 ? (ushort)0xFFFF : (ushort)Math.Max(1, t.Size)); break;
        default: U8(0xE7); U16(t.Size > 4000 ? (ushort)0xFFFF : (ushort)(Math.Max(1, t.Size) * 2)); Bytes(Collation); break;
      }
      BVarChar(name);
    }
    foreach (var r in rows)
    {
      U8(0xD1);
      for (int i = 0; i < cols.Count; i++) Value(cols[i].T, r[i]);
    }
  }

  static byte DecLen(byte prec) => (byte)(prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17);

  static DateTime Date(object v) => v switch
  {
    DateTime d => d, string s => DateTime.Parse(s, Inv, DateTimeStyles.AllowWhiteSpaces),
    double x => DateTime.FromOADate(x), _ => new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv))
  };

  void Value(SqlT t, object? v)
  {
    bool plp = (t.K == 's' && t.Size > 4000) || (t.K == 'x' && t.Size > 8000);
    if (v == null)
    {
      if (plp) I64(-1);
      else if (t.K is 's' or 'x') U16(0xFFFF);
      else U8(0);
      return;
    }
    switch (t.K)
    {
      case 'i':
        long l = v is string si ? long.Parse(si, Inv) : Convert.ToInt64(v, Inv);
        U8((byte)t.Size);
        if (t.Size == 1) U8((byte)l); else if (t.Size == 2) U16((ushort)(short)l); else if (t.Size == 4) U32((uint)(int)l); else I64(l);
        break;
      case 'b': U8(1); U8(v is string sb ? (byte)(sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : (byte)(Convert.ToDouble(v, Inv) != 0 ? 1 : 0)); break;
      case 'f':
        double dv = Convert.ToDouble(v, Inv);
        if (t.Size == 4) { U8(4); Bytes(BitConverter.GetBytes((float)dv)); } else { U8(8); Bytes(BitConverter.GetBytes(dv)); }
        break;
      case 'd':
        {
          decimal m = Math.Round(v is double dd ? (decimal)dd : Convert.ToDecimal(v, Inv), t.Scale, MidpointRounding.AwayFromZero);
          var mag = BigInteger.Abs(new BigInteger(m * (decimal)Math.Pow(10, t.Scale)));
          byte n = DecLen(t.Prec); U8(n); U8((byte)(m < 0 ? 0 : 1));
          var bytes = new byte[n - 1]; mag.TryWriteBytes(bytes, out _, isUnsigned: true); Bytes(bytes);
          break;
        }
      case 't':
        {
          var d = Date(v); var baseD = new DateTime(1900, 1, 1);
          int days = (int)(d.Date - baseD).TotalDays; uint ticks = (uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / 10000000);
          if (ticks >= 25920000) { days++; ticks = 0; }
          U8(8); U32((uint)days); U32(ticks);
          break;
        }
      case '2':
      case 'D':
        {
          var d = Date(v); int tl = t.K == 'D' ? 0 : t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
          U8((byte)(3 + tl));
          long time = d.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - t.Scale);
          for (int i = 0; i < tl; i++) U8((byte)(time >> (8 * i)));
          int days = (int)(d.Date - DateTime.MinValue).TotalDays;
          U8((byte)days); U8((byte)(days >> 8)); U8((byte)(days >> 16));
          break;
        }
      case 'g': U8(16); Bytes((v is byte[] gb ? new Guid(gb) : Guid.Parse(Convert.ToString(v, Inv)!)).ToByteArray()); break;
      default:
        {
          var data = v is byte[] raw ? raw : t.K == 'x' ? Encoding.UTF8.GetBytes(Convert.ToString(v, Inv)!)
            : Encoding.Unicode.GetBytes(v is double x ? x.ToString("R", Inv) : Convert.ToString(v, Inv)!);
          if (plp) { I64(data.Length); if (data.Length > 0) { U32((uint)data.Length); Bytes(data); } U32(0); }
          else { U16((ushort)data.Length); Bytes(data); }
          break;
        }
    }
  }

  public void Send(Stream s)
  {
    var data = ms.GetBuffer(); int len = (int)ms.Length, off = 0, max = packetSize - 8; byte id = 1;
    if (len == 0) return;
    var pkt = new byte[packetSize];
    while (off < len)
    {
      int n = Math.Min(max, len - off);
      pkt[0] = 4; pkt[1] = (byte)(off + n >= len ? 1 : 0);
      WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
      // Every packet carries the same fixed session id, while SQL Server puts each connection's
      // own id here.
      pkt[4] = 0; pkt[5] = 51; pkt[6] = id++; pkt[7] = 0;
      Array.Copy(data, off, pkt, 8, n);
      s.Write(pkt, 0, n + 8);
      off += n;
    }
    s.Flush();
  }
}
