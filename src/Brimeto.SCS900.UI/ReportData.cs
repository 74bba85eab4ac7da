using System.Collections.Generic;

namespace Brimeto.SCS900.UI
{
   /// <summary>The groups of a report, in the order they were added; a report control shows them.</summary>
   public class Report
   {
      private readonly List<ReportGroupItem> m_groups = new List<ReportGroupItem>();

      public void AddGroupItem(ReportGroupItem item)
      {
         m_groups.Add(item);
      }

      public IEnumerable<ReportGroupItem> GetReportGroupItems()
      {
         return m_groups;
      }
   }
}
