/*
 * Tracks registered component objects and warns about outdated versions. DisplayVersionWarning
 * asks a component for its items, keeps the versioned ones whose comparison is Less, and shows
 * them all in one warning box.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Brimeto.SCS900.Framework.Utilities
{
   /// <summary>A part of the program (an instrument, a receiver) that lists its components and versions.</summary>
   public interface IComponentObject
   {
      void GetComponentItems(List<ComponentItem> components);
   }

   [System.Flags]
   public enum DisplayVersionWarningFlags
   {
      NONE = 0
   }

   /// <summary>Keeps the registered components of the program.</summary>
   public interface IComponentController
   {
      void RegisterComponent(IComponentObject component);
      void UnregisterComponent(IComponentObject component);
      void DisplayVersionWarning(IComponentObject component, DisplayVersionWarningFlags flags);
   }

   public class ComponentController : IComponentController
   {
      private readonly List<IComponentObject> m_components = new List<IComponentObject>();

      public void RegisterComponent(IComponentObject component)
      {
         // A component already in the list is not added a second time.
         if (!m_components.Contains(component))
            m_components.Add(component);
      }

      public void UnregisterComponent(IComponentObject component)
      {
         // Removing a component that was never registered does nothing.
         m_components.Remove(component);
      }

      /// <summary>Warns when a component runs a version older than the one the program needs.</summary>
      public void DisplayVersionWarning(IComponentObject component, DisplayVersionWarningFlags flags)
      {
         // Works on any component passed in, whether or not it is registered.
         List<ComponentItem> items = new List<ComponentItem>();
         component.GetComponentItems(items);
         StringBuilder text = new StringBuilder();
         foreach (ComponentItem item in items)
         {
            VersionedComponentItem versioned = item as VersionedComponentItem;
            if (versioned != null && versioned.Comparison == VersionCompare.Less)
               text.AppendLine(versioned.Name + ": " + versioned.Version + " (" + versioned.RequiredVersion + ")");
         }
         // No box appears when no item is older than required.
         if (text.Length > 0)
            MessageBox.Show("The version is older than the program needs:" + System.Environment.NewLine + text, "SCS900", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
   }
}
