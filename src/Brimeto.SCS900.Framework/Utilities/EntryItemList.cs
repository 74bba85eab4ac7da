/*
 * Supplies list entries keyed by a value of type T, and the component items shown with their
 * versions. EntryItemList keeps entries in the order they were added and finds one by key.
 * VersionedComponentItem reads version numbers from text and compares them, giving the
 * VersionCompare that ComponentController checks for Less.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Utilities
{
   /// <summary>A choice shown to the user: a key, its text and optional data.</summary>
   public class EntryItem<T> : INLFormattableSmartString
   {
      public EntryItem(T key, NLSmartString text, object[] data)
      {
         Key = key;
         Text = text;
         Data = data;
      }

      public T Key { get; }
      public NLSmartString Text { get; }
      public object[] Data { get; }

      public NLSmartString ToSmartString()
      {
         return Text;
      }

      public override string ToString()
      {
         // A null text gives an empty string instead of throwing.
         return Text == null ? string.Empty : Text.ToString();
      }
   }

   /// <summary>An ordered list of choices, found by key.</summary>
   public class EntryItemList<T> : IEnumerable<EntryItem<T>>
   {
      private readonly List<EntryItem<T>> m_items;

      /// <summary>
      /// The default capacity is four; the list still grows past it.
      /// </summary>
      public EntryItemList()
         : this(4)
      {
      }

      public EntryItemList(int capacity)
      {
         m_items = new List<EntryItem<T>>(capacity);
      }

      /// <summary>
      /// When no data arguments are given, params passes an empty array, so Data is empty rather
      /// than null.
      /// </summary>
      public EntryItem<T> Add(T key, NLSmartString text, params object[] data)
      {
         EntryItem<T> item = new EntryItem<T>(key, text, data);
         m_items.Add(item);
         return item;
      }

      public EntryItem<T> GetByKey(T key)
      {
         // Returns the first entry whose key equals key, or null when none does; with duplicate
         // keys the earlier entry wins, and the default comparer also matches null keys.
         return m_items.Find(i => EqualityComparer<T>.Default.Equals(i.Key, key));
      }

      public IEnumerator<EntryItem<T>> GetEnumerator()
      {
         return m_items.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }

   /// <summary>
   /// Unknown is zero, so a default VersionCompare is Unknown.
   /// </summary>
   public enum VersionCompare { Unknown, Less, Equal, Greater }

   /// <summary>A component of the system shown in the about list: a name, a description and details.</summary>
   public class ComponentItem
   {
      private readonly List<KeyValuePair<NLSmartString, NLSmartString>> m_subcomponents = new List<KeyValuePair<NLSmartString, NLSmartString>>();

      /// <summary>
      /// The constructor is protected, so items are made through the subclasses' Create methods.
      /// </summary>
      protected ComponentItem(NLSmartString name, NLSmartString description)
      {
         Name = name;
         Description = description;
      }

      public NLSmartString Name { get; }
      public NLSmartString Description { get; }

      public void AddSubcomponent(NLSmartString name, NLSmartString value)
      {
         m_subcomponents.Add(new KeyValuePair<NLSmartString, NLSmartString>(name, value));
      }
   }

   public class InfoComponentItem : ComponentItem
   {
      private InfoComponentItem(NLSmartString name, NLSmartString description)
         : base(name, description)
      {
      }

      public static ComponentItem Create(NLSmartString name, NLSmartString description)
      {
         return new InfoComponentItem(name, description);
      }
   }

   /// <summary>A component with a version, compared with the version it needs.</summary>
   public class VersionedComponentItem : ComponentItem
   {
      private VersionedComponentItem(NLSmartString name, NLSmartString description)
         : base(name, description)
      {
      }

      public NLSmartString VersionLabel { get; private set; }
      public NLSmartString Version { get; private set; }
      public NLSmartString RequiredVersion { get; private set; }
      public VersionCompare Comparison { get; private set; }

      public static ComponentItem Create(NLSmartString name, NLSmartString versionLabel, NLSmartString version, NLSmartString requiredVersion, VersionCompare comparison)
      {
         // The version text also serves as the item's description.
         VersionedComponentItem item = new VersionedComponentItem(name, version);
         item.VersionLabel = versionLabel;
         item.Version = version;
         item.RequiredVersion = requiredVersion;
         item.Comparison = comparison;
         return item;
      }

      /// <summary>Reads "1.2.3" (digits and dots from the start of the text); null when there is no number.</summary>
      public static Version VersionFromString(string text)
      {
         int end = 0;
         // Scans only the leading digits and dots, so "10.2.3b" stops at the b and "v1.2" yields
         // no number.
         while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.'))
            end++;
         // Trimming the outer dots and dropping empty parts turns ".4..1." into the parts 4 and 1.
         string[] parts = text.Substring(0, end).Trim('.').Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
         if (parts.Length == 0)
            return null;
         // A single part becomes a two-part version, so "7" becomes 7.0. More than four parts keep
         // the first four, so "1.2.3.4.5" becomes 1.2.3.4. A part beyond int range makes parsing
         // throw OverflowException.
         return parts.Length == 1 ? new Version(int.Parse(parts[0]), 0) : new Version(string.Join(".", parts, 0, Math.Min(parts.Length, 4)));
      }

      public static VersionCompare CompareVersions(Version version, Version required)
      {
         // Gives Unknown when either version is missing, as it is when VersionFromString found no
         // number.
         if (version == null || required == null)
            return VersionCompare.Unknown;
         int c = version.CompareTo(required);
         // System.Version ranks an absent part below zero, so 1.2 compared with 1.2.0 gives Less.
         return c < 0 ? VersionCompare.Less : c > 0 ? VersionCompare.Greater : VersionCompare.Equal;
      }
   }
}
