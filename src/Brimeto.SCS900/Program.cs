using System;
using System.Windows.Forms;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900
{
   internal static class Program
   {
      [STAThread]
      private static void Main()
      {
         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);
         MainForm mainForm = new MainForm();
         mainForm.SetStatus("Not connected");
         Application.Run(mainForm);
      }
   }
}
