/*
 * Collects task log lines in memory per section and appends them to a text file beside the
 * settings file when the section is saved; a section that is never saved writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>The task log: each saved section is appended to TaskLog.txt in the SCS900 data folder.</summary>
   public class TaskLogger : IGCTaskLogger
   {
      public static readonly TaskLogger Instance = new TaskLogger();

      public static string LogFile
      {
         get { return Path.Combine(Path.GetDirectoryName(Param.SettingsFile), "TaskLog.txt"); }
      }

      public IGCTaskSection StartSection(NLSmartString title, LoggerFlags flags)
      {
         return new Section(title, flags);
      }

      private class Section : IGCTaskSection
      {
         private readonly List<string> m_lines = new List<string>();

         public Section(NLSmartString title, LoggerFlags flags)
         {
            // With LoggerFlags.Timestamp the title is prefixed by the local time in yyyy-MM-dd
            // HH:mm:ss form.
            m_lines.Add(((flags & LoggerFlags.Timestamp) != 0 ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") : string.Empty) + title);
         }

         public void AddText(NLSmartString label, NLSmartString text)
         {
            m_lines.Add("   " + label + ": " + text);
         }

         public void AddUInt32(NLSmartString label, uint value)
         {
            m_lines.Add("   " + label + ": " + value);
         }

         public void AddReportGroupItem(ReportGroupItem item)
         {
            // An item with an empty title and value adds no header line; its sub-items are still
            // added.
            if (!item.Title.IsEmpty() || !item.Value.IsEmpty())
               AddText(item.Title, item.Value);
            foreach (KeyValuePair<NLSmartString, NLSmartString> pair in item.Items)
               AddText(pair.Key, pair.Value);
         }

         public void Save()
         {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            // Appending creates the file when absent; saving the same section twice writes its
            // lines twice.
            File.AppendAllLines(LogFile, m_lines);
         }
      }
   }
}
