/*
 * Writes PDF text operators straight into a PdfCanvas's private content stream, reaching canvas
 * and font internals through reflection looked up once by name. PdfTextWriter keeps one FontState
 * per PdfDocument. It loads a font file on first use, adds a new CID entry to that font's private
 * maps and width array for each unseen code point, and writes one positioned, horizontally scaled
 * line per run. TrueTypeSubsetter draws solid-brush text in non-standard families through a
 * per-document face cache, with optional synthetic bold, italic, underline and strikeout. It also
 * reads font tables through GDI and reassembles them into a standalone TrueType program. Both
 * drawing entry points return false before writing to the stream when a reflected member, font or
 * character cannot be handled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections;
using App.Resources;
using Pdf.Core;
using PdfFonts;

namespace Helpers;

internal static class PdfTextWriter
{
   /// <summary>
   /// A run's text plus its target position and Advance, the width the run must fill; WriteGlyphs
   /// stretches the glyphs horizontally to match Advance.
   /// </summary>
   internal readonly struct GlyphRun
   {
      internal GlyphRun(string text, float x, float y, float advance) { Text = text; X = x; Y = y; Advance = advance; }
      internal string Text { get; }
      internal float X { get; }
      internal float Y { get; }
      internal float Advance { get; }
   }
   /// <summary>
   /// Per-document state. Widths mirrors every width added to the font's array, so run widths can
   /// be summed without reading the PdfArray back. BorrowedGlyph replaces code points the font
   /// cannot map.
   /// </summary>
   private sealed class FontState
   {
      internal FontFile? Font;
      internal int BorrowedGlyph;
      internal readonly Dictionary<int, int> Widths = new();
   }
   /// <summary>
   /// Each reflected member is null when its name does not match. Every use either tests for null
   /// or, in GetOrAddCid, runs only after GetFontState has checked the fields.
   /// </summary>
   static readonly FieldInfo? StreamField = typeof(PdfCanvas).GetField(ResourceStrings.Text139(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly FieldInfo? DocumentField = typeof(PdfCanvas).GetField(ResourceStrings.Text140(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly MethodInfo? EndTextMethod = typeof(PdfCanvas).GetMethod(ResourceStrings.Text141(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly MethodInfo? SelectFontMethod = typeof(PdfCanvas).GetMethod(ResourceStrings.Text142(), BindingFlags.Instance|BindingFlags.NonPublic, null, new[] { typeof(Font), typeof(string) }, null);
   static readonly FieldInfo? UnicodeToCidField = typeof(FontFile).GetField(ResourceStrings.Text143(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly FieldInfo? CidToUnicodeField = typeof(FontFile).GetField(ResourceStrings.Text144(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly FieldInfo? CidToGidField = typeof(FontFile).GetField(ResourceStrings.Text145(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly FieldInfo? CidWidthsField = typeof(FontFile).GetField(ResourceStrings.Text146(), BindingFlags.Instance|BindingFlags.NonPublic);
   static readonly FieldInfo? CidToGidStreamField = typeof(FontFile).GetField(ResourceStrings.Text147(), BindingFlags.Instance|BindingFlags.NonPublic);
   /// <summary>
   /// Keys state weakly by document, so all canvases of one document share one font and the state
   /// is dropped along with the document.
   /// </summary>
   static readonly ConditionalWeakTable<PdfDocument, FontState> Carriers = new();
   private const BindingFlags Private = BindingFlags.Instance|BindingFlags.NonPublic;
   
   /// <summary>
   /// Reports success when the method is absent. It returns false only when the invoked method
   /// throws ArgumentException, which reflection wraps; other exceptions propagate.
   /// </summary>
   internal static bool TrySelectFont(PdfCanvas canvas, Font font, string text)
{ if (SelectFontMethod is null) return true; try { SelectFontMethod.Invoke(canvas, new object[] { font, text }); return true; } catch(TargetInvocationException e) when (e.InnerException is ArgumentException) { return false; } }

   /// <summary>
   /// Returns null without touching the canvas when the stream field is missing. Otherwise it
   /// closes the canvas's text section first, so the caller's raw output follows a finished
   /// section.
   /// </summary>
   internal static PdfWriter? GetContentStream(PdfCanvas canvas) { if (StreamField?.GetValue(canvas) is not PdfWriter writer) return null; EndTextMethod?.Invoke(canvas, null); return writer; }
   internal static PdfDocument? GetFontObject(PdfCanvas canvas) => DocumentField?.GetValue(canvas) as PdfDocument;
   /// <summary>
   /// First pass: a surrogate pair becomes one code point, while lone surrogates and control
   /// characters are skipped. Each CID is formatted with the Text56 format and its width added; "A"
   /// plus U+0301 gives the width of A plus 0. A -1 aborts with false, but CIDs already added stay
   /// in the font. Runs with no CIDs are dropped.
   /// </summary>
   internal static bool WriteGlyphs(PdfCanvas canvas, IReadOnlyList<GlyphRun> runs, float fontSize, bool alternate)
{ if (runs.Count == 0 || fontSize <= 0) return false; if (StreamField?.GetValue(canvas) is not PdfWriter writer || DocumentField?.GetValue(canvas) is not PdfDocument document) return false; var state=GetFontState(document); if (state?.Font is not {} font) return false; List<(GlyphRun run, string shown, int width)> shownRuns = new(); foreach(var run in runs){ var shown=new StringBuilder(); int width=0; for(int i=0;i<run.Text.Length;i++){ int cp=run.Text[i]; if(char.IsHighSurrogate(run.Text[i])&&i+1<run.Text.Length&&char.IsLowSurrogate(run.Text[i+1])) cp=char.ConvertToUtf32(run.Text[i],run.Text[++i]); else if(char.IsSurrogate(run.Text[i])||char.IsControl(run.Text[i])) continue; int cid=GetOrAddCid(state,font,cp); if(cid<0) return false; shown.Append(cid.ToString(ResourceStrings.Text56(),CultureInfo.InvariantCulture)); width+=state.Widths[cid];} if(shown.Length>0) shownRuns.Add((run,shown.ToString(),width)); } if(shownRuns.Count==0)return false; EndTextMethod?.Invoke(canvas,null); canvas.Resources.A(); canvas.Resources.A((PdfFont)font); writer.WriteLine(ResourceStrings.Text124()); writer.WriteLine(ResourceStrings.Text125()); writer.WriteLine(ResourceStrings.Text126()); writer.WriteLine(font.Name+ResourceStrings.Text27()+FormatNumber(fontSize)+ResourceStrings.Text127());
   // The scale is a percentage of the natural width, advance*fontSize/1000: 500 units at size 10
   // is 5, so run.Advance 6 gives 120. It falls back to 100 when either width is zero. alternate
   // picks the positioning operator.
   foreach(var item in shownRuns){ var (run,text,advance)=item; float scale=run.Advance>0&&advance>0?100*run.Advance/(advance*fontSize/1000f):100; writer.WriteLine(FormatNumber(scale)+ResourceStrings.Text128()); writer.WriteLine((alternate?ResourceStrings.Text130():ResourceStrings.Text129())+FormatNumber(run.X)+ResourceStrings.Text27()+FormatNumber(run.Y)+ResourceStrings.Text131()); writer.WriteLine(ResourceStrings.Text132()+text+ResourceStrings.Text133()); } writer.WriteLine(ResourceStrings.Text134()); writer.WriteLine(ResourceStrings.Text135()); return true; }

   /// <summary>
   /// Loads the font at most once per document; on failure Font stays null and the next call
   /// retries. The second name is a fallback. BorrowedGlyph takes Parser.B for 0x3000 when
   /// positive, otherwise Parser.B for 32, floored at 0.
   /// </summary>
   private static FontState? GetFontState(PdfDocument document){ var state=Carriers.GetValue(document,_=>new()); if(state.Font!=null)return state; if(UnicodeToCidField is null||CidToUnicodeField is null||CidToGidField is null||CidWidthsField is null||CidToGidStreamField is null)return null; var font=FontFile.A(ResourceStrings.Text136())??FontFile.A(ResourceStrings.Text137()); if(font is null)return null; font.A(document); state.Font=font; int borrowed=font.Parser.B(0x3000); state.BorrowedGlyph=borrowed>0?borrowed:Math.Max(0,font.Parser.B(32)); return state; }
   /// <summary>
   /// Any private collection with an unexpected type yields -1, which makes WriteGlyphs fail.
   /// </summary>
   private static int GetOrAddCid(FontState state,FontFile font,int codePoint){ if(UnicodeToCidField.GetValue(font)is not Hashtable u||CidToUnicodeField.GetValue(font)is not Hashtable rev||CidToGidField.GetValue(font)is not ArrayList gids||CidWidthsField.GetValue(font)is not PdfArray widths||CidToGidStreamField.GetValue(font)is not CidGidMapSource maps)return -1;
      // Reuses the CID of a code point seen before, so repeated characters share one entry.
      if(u[codePoint] is int known)return known;
      // CIDs are dense indexes into gids starting at 0, capped at 0xffff. A non-positive glyph
      // becomes BorrowedGlyph and a non-positive width becomes 1000. Marks, format characters and
      // the three listed ranges get width 0, so they add nothing to a run's width.
      int cid=gids.Count; if(cid>0xffff)return -1; int glyph=font.Parser.B(codePoint); if(glyph<=0)glyph=state.BorrowedGlyph; int width=font.Parser.C(glyph); if(width<=0)width=1000; var cat=CharUnicodeInfo.GetUnicodeCategory(char.ConvertFromUtf32(codePoint),0); if((cat is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark or UnicodeCategory.Format)||(codePoint>=0x1f3fb&&codePoint<=0x1f3ff)||(codePoint>=0xfe00&&codePoint<=0xfe0f)||(codePoint>=0xE0100&&codePoint<=0xE01EF)) width=0;
      // Widths are appended as the CID followed by a one-element array. The whole map is rebuilt
      // at two big-endian bytes per CID on every addition; glyph 0x0123 at CID 2 fills bytes 4 and
      // 5 with 0x01 and 0x23.
      u[codePoint]=cid;rev[cid]=codePoint;gids.Add(glyph);widths.Add(cid);PdfArray entry=new();entry.Add(width);widths.Add(entry);state.Widths[cid]=width;byte[] map=new byte[(gids.Count)*2];for(int i=0;i<gids.Count;i++){int v=(int)gids[i];map[i*2]=(byte)(v>>8);map[i*2+1]=(byte)v;}maps.A(map);return cid; }

   /// <summary>
   /// Invariant culture keeps the decimal separator a period in every locale.
   /// </summary>
   private static string FormatNumber(float value) => value.ToString(ResourceStrings.Text138(), CultureInfo.InvariantCulture);
}

internal static partial class TrueTypeSubsetter
{
   private const BindingFlags Private = BindingFlags.Instance|BindingFlags.NonPublic;

   /// <summary>
   /// When this constructor is not found, DrawText refuses.
   /// </summary>
   static readonly ConstructorInfo? EmbeddedFontConstructor = typeof(FontFile).GetConstructor(
      BindingFlags.Instance | BindingFlags.NonPublic,
      null,
      new[] { typeof(FontFileSource) },
      null
   );
   
   /// <summary>
   /// Faces cached per document under string keys.
   /// </summary>
   static readonly ConditionalWeakTable<PdfDocument, Dictionary<string, FaceInfo>> Faces = new ();
   /// <summary>
   /// Table tags that ReadFontProgram skips, so they never reach the assembled program.
   /// </summary>
   static readonly string[] DroppedTables = [
      ResourceStrings.Text166(), ResourceStrings.Text167(), ResourceStrings.Text168(), ResourceStrings.Text169(),
      ResourceStrings.Text170(), ResourceStrings.Text171(), ResourceStrings.Text172(), ResourceStrings.Text173(),
      ResourceStrings.Text174(), ResourceStrings.Text175(), ResourceStrings.Text176(), ResourceStrings.Text177(),
      ResourceStrings.Text178(), ResourceStrings.Text179(), ResourceStrings.Text180(), ResourceStrings.Text181(),
      ResourceStrings.Text54(), ResourceStrings.Text182(), ResourceStrings.Text183(), ResourceStrings.Text184(),
      ResourceStrings.Text185(), ResourceStrings.Text186(), ResourceStrings.Text187(), ResourceStrings.Text188(),
      ResourceStrings.Text189(), ResourceStrings.Text190(), ResourceStrings.Text191(), ResourceStrings.Text192(),
      ResourceStrings.Text193(), ResourceStrings.Text194(), ResourceStrings.Text195(), ResourceStrings.Text196(),
      ResourceStrings.Text197()
   ];
   
   internal static string FormatNumber(float value) => value.ToString(ResourceStrings.Text138(), CultureInfo.InvariantCulture);

   /// <summary>
   /// For these four family names, DrawText returns false and leaves drawing to the caller.
   /// </summary>
   internal static bool IsStandardFamily(FontFamily family)
      { string n=family.Name; return n==ResourceStrings.Text148()||n==ResourceStrings.Text64()||n==ResourceStrings.Text149()||n==ResourceStrings.Text150(); }
      
   /// <summary>
   /// pu scales bounds into text space, pt offsets y and print is the font size. One entry the font
   /// cannot render aborts the whole call. An item's width is the distance to the next entry when
   /// that entry sits on the same line (Y within 1) and to the right, otherwise its own width: X
   /// 10, next X 16 gives 6 before scaling.
   /// </summary>
   internal static bool DrawText(PdfCanvas canvas,Font font,Brush brush,IReadOnlyList<(string text,RectangleF bounds)> characters,float pt,float pu,float print)
{ if(characters.Count==0 || IsStandardFamily(font.FontFamily) || brush is not SolidBrush solid || EmbeddedFontConstructor is null) return false; var document=PdfTextWriter.GetFontObject(canvas); if(document is null)return false; var face=GetFace(document,font); if(face is null)return false; List<(string n,float x,float y,float w,bool wspace)> itemsInTextSpaceUnits=new();
      try{ for(int i=0;i<characters.Count;i++){ var (n,bounds)=characters[i]; string consumed=new string(n.Where(ch=>!char.IsControl(ch)).ToArray()); if(consumed.Length==0)continue; if(!CanRender(face.Font,consumed)) return false; float nextX=i+1<characters.Count&&Math.Abs(characters[i+1].bounds.Y-bounds.Y)<1&&characters[i+1].bounds.X>bounds.X?characters[i+1].bounds.X-bounds.X:bounds.Width; itemsInTextSpaceUnits.Add((face.Font.b(consumed),bounds.X*pu,bounds.Y*pu+pt,nextX*pu,consumed.All(char.IsWhiteSpace)));} }catch(ArgumentException){ return false; }
      if(itemsInTextSpaceUnits.Count==0)return false;
      // Color components are mapped to 0–1. Synthetic bold adds a stroke color and a line width of
      // max(.1, print*.03), so 0.36 at size 12, and picks the other render mode string.
      var writer=PdfTextWriter.GetContentStream(canvas); if(writer is null)return false; var cr=solid.Color; var css=FormatNumber(cr.R/255f)+ResourceStrings.Text27()+FormatNumber(cr.G/255f)+ResourceStrings.Text27()+FormatNumber(cr.B/255f); canvas.Resources.A(); canvas.Resources.A((PdfFont)face.Font); writer.WriteLine(ResourceStrings.Text124()); writer.WriteLine(css+ResourceStrings.Text151()); if(face.SyntheticBold){writer.WriteLine(css+ResourceStrings.Text152());writer.WriteLine(FormatNumber(Math.Max(.1f,print*.03f))+ResourceStrings.Text153());} writer.WriteLine(ResourceStrings.Text125()); writer.WriteLine(face.SyntheticBold?ResourceStrings.Text155():ResourceStrings.Text154()); writer.WriteLine(face.Font.Name+ResourceStrings.Text27()+FormatNumber(print)+ResourceStrings.Text127());
      // Each item gets its own matrix; synthetic italic selects the alternate matrix string.
      foreach(var it in itemsInTextSpaceUnits){writer.WriteLine(ResourceStrings.Text156()+(face.SyntheticItalic?ResourceStrings.Text158():ResourceStrings.Text157())+ResourceStrings.Text159()+FormatNumber(it.x)+ResourceStrings.Text27()+FormatNumber(it.y)+ResourceStrings.Text131()); writer.WriteLine(ResourceStrings.Text132()+it.n+ResourceStrings.Text133());}
      // The line width is max(.2, print/16). Underlines sit at y+print*.12 and strikeouts at
      // y-print*.30; at size 16 that is width 1, +1.92 and -4.8. Whitespace-only items get no
      // lines.
      writer.WriteLine(ResourceStrings.Text134()); if(font.Underline||font.Strikeout){ writer.WriteLine(ResourceStrings.Text160()+FormatNumber(Math.Max(.2f,print/16))+ResourceStrings.Text161()+css+ResourceStrings.Text152()); foreach(var it in itemsInTextSpaceUnits.Where(it=>!it.wspace)){ if(font.Underline)writer.WriteLine(FormatNumber(it.x)+ResourceStrings.Text27()+FormatNumber(it.y+print*.12f)+ResourceStrings.Text162()+FormatNumber(it.x+it.w)+ResourceStrings.Text27()+FormatNumber(it.y+print*.12f)+ResourceStrings.Text163()); if(font.Strikeout)writer.WriteLine(FormatNumber(it.x)+ResourceStrings.Text27()+FormatNumber(it.y-print*.30f)+ResourceStrings.Text162()+FormatNumber(it.x+it.w)+ResourceStrings.Text27()+FormatNumber(it.y-print*.30f)+ResourceStrings.Text163());} } writer.WriteLine(ResourceStrings.Text135()); return true; }
      
   /// <summary>
   /// Rejects lone surrogates and any code point whose Parser.B is not positive.
   /// </summary>
   private static bool CanRender(FontFile font,string text){ for(int i=0;i<text.Length;i++){ int cp=text[i]; if(char.IsHighSurrogate(text[i])&&i+1<text.Length&&char.IsLowSurrogate(text[i+1])) cp=char.ConvertToUtf32(text[i],text[++i]); else if(char.IsSurrogate(text[i]))return false; if(font.Parser.B(cp)<=0)return false;} return true; }

   private sealed class FaceInfo
   {
      internal FaceInfo(FontFile f,bool b,bool i){Font=f;SyntheticBold=b;SyntheticItalic=i;}
      internal FontFile Font{get;}
      internal bool SyntheticBold{get;}
      internal bool SyntheticItalic{get;}
   }

   /// <summary>
   /// Builds a 100-pixel GDI font that keeps only the bold and italic style bits, then reads it
   /// through a memory DC.
   /// </summary>
   private static byte[]? ReadFontProgram(Font font,out int weight,out bool italic)
   {
      weight=400;italic=false;
      using var face=new Font(font.FontFamily,100,font.Style&(FontStyle.Bold|FontStyle.Italic),GraphicsUnit.Pixel);
      // The inner finally reselects the old object before the outer one deletes the DC and font
      // handle.
      var hf=face.ToHfont();var dc=NativeGdi.CreateCompatibleDC(IntPtr.Zero);
      try{
         if(dc==IntPtr.Zero)return null;
         var old=NativeGdi.SelectObject(dc,hf);
         try{
      var directory=ReadTable(dc,0,12);if(directory is null)return null;
      // A table count outside 1..200 is rejected; 10 tables means the next read covers 12+160
      // bytes.
      int count=ReadUInt16(directory,4);if(count<=0||count>200)return null;
      var records=ReadTable(dc,0,12+16*count);if(records is null)return null;
      var tables=new SortedDictionary<string,byte[]>(StringComparer.Ordinal);
      // GetFontData takes the tag with its first character in the low byte, so the record's bytes
      // are packed little-endian. An empty table is stored as empty. A failed read throws
      // InvalidDataException, which passes through the finally blocks uncaught.
      for(int i=0;i<count;i++){int r=12+16*i;var n=Encoding.ASCII.GetString(records,r,4);if(DroppedTables.Contains(n))continue;uint tag=(uint)records[r]|((uint)records[r+1]<<8)|((uint)records[r+2]<<16)|((uint)records[r+3]<<24);int len=(int)ReadUInt32(records,r+12);if(len<0)return null;tables[n]=len==0?[]:ReadTable(dc,tag,len)??throw new InvalidDataException(n);}
      // Without any of these nine tables, no program is built.
      foreach(var required in new[]{ResourceStrings.Text40(),ResourceStrings.Text42(),ResourceStrings.Text51(),ResourceStrings.Text44(),ResourceStrings.Text48(),ResourceStrings.Text164(),ResourceStrings.Text165(),ResourceStrings.Text53(),ResourceStrings.Text46()})if(!tables.ContainsKey(required))return null;
      var os2=tables[ResourceStrings.Text46()];if(os2.Length<0x40)return null;
      var os2FsType=ReadUInt16(os2,0x08);
      // Returns null when the low four bits of the 16-bit value at offset 8 equal 2, or when bit
      // 0x0200 is set.
      if((os2FsType&0x0f)==0x02 || (os2FsType & 0x0200) != 0) return null;
   
      weight=ReadUInt16(os2,4);
      // Italic comes from bit 0 at offset 0x3e, or from bit 1 at offset 44 of the Text40 table
      // when that table has at least 46 bytes.
      italic=(ReadUInt16(os2,0x3e)&1)!=0 || tables[ResourceStrings.Text40()].Length>=46 && (ReadUInt16(tables[ResourceStrings.Text40()],44)&2)!=0;
      return AssembleFont(tables);
         }finally{NativeGdi.SelectObject(dc,old); }
         }finally{ if(dc!=IntPtr.Zero)NativeGdi.DeleteDC(dc); NativeGdi.DeleteObject(hf); }
   }
      
   /// <summary>
   /// Treats uint.MaxValue or a short read as failure.
   /// </summary>
   private static byte[]? ReadTable(IntPtr dc,uint tag,int n){var b=new byte[n];uint r=NativeGdi.GetFontData(dc,tag,0,b,(uint)n);return r!=uint.MaxValue&&r>=(uint)n?b:null;}
   /// <summary>
   /// Size is the header plus 16 bytes per record plus each table padded to 4: lengths 5, 8 and 1
   /// give 12+48+8+8+4=80. p is the largest power of two not above the count; for 9 tables, p=8,
   /// ex=3, 128 and 16. The sorted dictionary writes records in ordinal tag order.
   /// </summary>
   private static byte[] AssembleFont(SortedDictionary<string,byte[]> tables){int size=12+tables.Count*16+tables.Values.Sum(static v=>(v.Length+3)&~3);var o=new byte[size];WriteUInt32(o,0x00,0x00010000u);WriteUInt16(o,0x04,tables.Count);int p=1,ex=0;while(p*2<=tables.Count){p*=2;ex++;}WriteUInt16(o,0x06,p*16);WriteUInt16(o,0x08,ex);WriteUInt16(o,0x0a,tables.Count*16-p*16);int rec=12,cur=12+tables.Count*16;int hx=0;
      // The Text40 table is cloned with bytes 8..11 zeroed before its checksum, so the dictionary
      // stays unchanged. Padding bytes stay zero.
      foreach(var item in tables){var v=item.Value;if(item.Key==ResourceStrings.Text40()){v=(byte[])v.Clone();if(v.Length>=12)WriteUInt32(v,0x08,0u);}Buffer.BlockCopy(Encoding.ASCII.GetBytes(item.Key),0,o,rec,4);WriteUInt32(o,rec+4,Checksum(v));WriteUInt32(o,rec+8,(uint)cur);WriteUInt32(o,rec+12,(uint)v.Length);Buffer.BlockCopy(v,0,o,cur,v.Length);if(item.Key==ResourceStrings.Text40())hx=cur;cur+=(v.Length+3)&~3;rec+=16;}
      // Stores the constant minus the whole-file checksum in that slot, so the file then sums to
      // the constant modulo 2^32.
      if(hx>0)WriteUInt32(o,hx+8,0xB1B0AFBAu-Checksum(o));return o;}
   private static int ReadUInt16(byte[] d,int o)=>d[o]<<8|d[o+1];
   private static uint ReadUInt32(byte[] d,int o)=>((uint)d[o]<<24)|((uint)d[o+1]<<16)|((uint)d[o+2]<<8)|d[o+3];
   private static void WriteUInt16(byte[] d,int o,int v){d[o]=(byte)(v>>8);d[o+1]=(byte)v;}
   private static void WriteUInt32(byte[] d,int o,uint v){d[o]=(byte)(v>>24);d[o+1]=(byte)(v>>16);d[o+2]=(byte)(v>>8);d[o+3]=(byte)v;}
   /// <summary>
   /// Sums big-endian 32-bit words with wraparound, zero-padding a final partial word; bytes 01 02
   /// count as 0x01020000.
   /// </summary>
   private static uint Checksum(byte[] d){uint s=0;for(int i=0;i<d.Length;i+=4)for(int b=0;b<4&&i+b<d.Length;b++) s+=(uint)d[i+b]<<(24-b*8);return s;}

   private static class NativeGdi{[DllImport("gdi32.dll",EntryPoint="GetFontData")] internal static extern uint GetFontData(IntPtr dc,uint tag,uint off,byte[] data,uint count);[DllImport("gdi32.dll",EntryPoint="CreateCompatibleDC")] internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);[DllImport("gdi32.dll",EntryPoint="DeleteDC")] internal static extern bool DeleteDC(IntPtr hdc);[DllImport("gdi32.dll",EntryPoint="SelectObject")] internal static extern IntPtr SelectObject(IntPtr hdc,IntPtr obj);[DllImport("gdi32.dll",EntryPoint="DeleteObject")] internal static extern bool DeleteObject(IntPtr obj);}
}
