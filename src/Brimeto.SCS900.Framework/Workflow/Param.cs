/*
 * Holds named workflow settings as invariant-culture text and reads them back as string, number,
 * bool, Guid or formatted text, with the default used while no value is set. Register names every
 * public static Param of an args class and loads saved values into the persistent ones. From then
 * on, Set on a persistent param rewrites the whole settings file under one lock, sharing the
 * cached dictionary that Load fills once and Register refills. Before Register a param has no
 * name, so it is not persistent and Set changes only memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>A named setting of a workflow args class. The Last… params and those of the …SettingsArgs classes are kept from one run to the next in the settings file.</summary>
   public class Param
   {
      /// <summary>
      /// Every text conversion uses it, so the saved file reads back the same under any user
      /// culture.
      /// </summary>
      private static readonly CultureInfo s_inv = CultureInfo.InvariantCulture;
      private static readonly object s_lock = new object();
      /// <summary>
      /// Cache of the settings file; null until Load runs, and Register sets it back to null to
      /// force a re-read.
      /// </summary>
      private static Dictionary<string, string> s_saved;
      private readonly string m_default;
      private readonly DoubleFormatTypes m_format;
      private string m_value;

      public Param(object defaultValue = null, DoubleFormatTypes format = DoubleFormatTypes.DECIMAL)
      {
         m_default = ToText(defaultValue);
         m_format = format;
      }

      public string Name { get; private set; }

      private bool Persistent
      {
         // The part after the first dot must contain "Last", or the whole name must contain
         // "SettingsArgs.": "TsSetupArgs.LastPoint" and "TsSetupSettingsArgs.Height" are kept,
         // "TsSetupArgs.Point" is not.
         get { return Name != null && (Name.Substring(Name.IndexOf('.') + 1).Contains("Last") || Name.Contains("SettingsArgs.")); }
      }

      public bool IsValid
      {
         get { return (m_value ?? m_default) != null; }
      }

      public string StringValue
      {
         get { return m_value ?? m_default ?? string.Empty; }
      }

      public NLSmartString Value
      {
         // Only a non-DECIMAL param with a value goes through its formatter; otherwise the raw
         // text is shown as fixed text.
         get { return m_format != DoubleFormatTypes.DECIMAL && IsValid ? Formatter.ToString(DoubleValue) : NLSmartString.FromFixedText(StringValue); }
      }

      public int IntValue
      {
         // Text that is not a whole number falls back to DoubleValue cut toward zero: "2.7" gives
         // 2, "-2.7" gives -2.
         get { int i; return int.TryParse(StringValue, NumberStyles.Integer, s_inv, out i) ? i : (int)DoubleValue; }
      }

      public double DoubleValue
      {
         get
         {
            double d;
            if (double.TryParse(StringValue, NumberStyles.Float, s_inv, out d))
               return d;
            // Text the invariant parse rejects goes to the formatter of this param's format; only
            // a FormatException from it becomes 0.0.
            try { return Formatter.FromString(StringValue); }
            catch (FormatException) { return 0.0; }
         }
      }

      public bool BoolValue
      {
         // ToText(true) stores "True", which matches here; "1" is true through IntValue.
         get { return StringValue == bool.TrueString || IntValue != 0; }
      }

      public Guid GuidValue
      {
         get { Guid g; return Guid.TryParse(StringValue, out g) ? g : Guid.Empty; }
      }

      public IDoubleFormatter Formatter
      {
         get { return Formatters.Instance.GetDoubleFormatter(m_format); }
      }

      public NLSmartString ValueWithUnit
      {
         get { return IsValid ? Formatter.ToString(DoubleValue, false, true) : NLSmartString.Empty; }
      }

      public override string ToString()
      {
         return Name;
      }

      public bool Equals(NLSmartString text)
      {
         return text != null && StringValue == text.ToString();
      }

      internal void Set(object value)
      {
         m_value = ToText(value);
         if (!Persistent)
            return;
         lock (s_lock)
         {
            // Loads the file first, so a write keeps the other params' saved values.
            Load();
            if (m_value == null)
               s_saved.Remove(Name);
            else
               s_saved[Name] = m_value;
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in s_saved)
               lines.Add(pair.Key + "=" + pair.Value.Replace("\r", " ").Replace("\n", " "));
            File.WriteAllLines(SettingsFile, lines.ToArray());
         }
      }

      internal void Reset()
      {
         // Removes a persistent param's entry, so the next run also sees the default.
         Set(null);
      }

      private static string ToText(object value)
      {
         if (value == null)
            return null;
         // "R" round-trips the double, so 0.1 is saved as "0.1" and reads back equal.
         if (value is double)
            return ((double)value).ToString("R", s_inv);
         return Convert.ToString(value, s_inv);
      }

      /// <summary>The settings file: SCS900\Settings.txt in the application data folder, one name=value a line.</summary>
      public static string SettingsFile
      {
         get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SCS900", "Settings.txt"); }
      }

      private static void Load()
      {
         if (s_saved != null)
            return;
         s_saved = new Dictionary<string, string>();
         if (!File.Exists(SettingsFile))
            return;
         foreach (string line in File.ReadAllLines(SettingsFile))
         {
            int eq = line.IndexOf('=');
            // Lines with no '=' or starting with it are skipped; a later duplicate name wins.
            if (eq > 0)
               s_saved[line.Substring(0, eq)] = line.Substring(eq + 1);
         }
      }

      /// <summary>Names the static params of an args class ("Class.Field") and gives the Last… ones their saved values.</summary>
      public static void Register(Type argsClass)
      {
         lock (s_lock)
         {
            // Dropping the cache makes each Register re-read the file.
            s_saved = null;
            Load();
         }
         foreach (FieldInfo field in argsClass.GetFields(BindingFlags.Public | BindingFlags.Static))
         {
            Param p = field.GetValue(null) as Param;
            if (p == null)
               continue;
            p.Name = argsClass.Name + "." + field.Name;
            string saved;
            // Assigning the field directly, not through Set, restores the value without writing
            // the file.
            if (p.Persistent && s_saved.TryGetValue(p.Name, out saved))
               p.m_value = saved;
         }
      }
   }

   /// <summary>A whole-number param: its formatter reads whole numbers.</summary>
   public class IntParam : Param
   {
      public IntParam(object defaultValue = null)
         : base(defaultValue)
      {
      }

      /// <summary>
      /// Hides Param.Formatter only when reached through an IntParam; Value and DoubleValue inside
      /// Param still use the double formatter.
      /// </summary>
      public new IntFormatter Formatter
      {
         get { return new IntFormatter(); }
      }
   }

   public class IntFormatter
   {
      public int FromString(string text)
      {
         // Null reads as empty, which int.Parse rejects with a FormatException; " 12" gives 12.
         return int.Parse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
      }
   }
}
