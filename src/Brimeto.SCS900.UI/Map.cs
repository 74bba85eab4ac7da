/*
 * Draws a north-up plan that fits every valid point and instrument location into the panel, and
 * lets a map task with optional top rows fill it. The task builds its panel in a fixed order: top
 * rows, then the map as the main control, then the plan objects. UpdatePlanObjects clears the
 * map's points, asks the task hook to add them again, and repaints. OnPaint recomputes the scale
 * from the current points on every paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.UI
{
   /// <summary>
   /// Each value's number is the index of a top control in the order OnCreatePanel made it.
   /// </summary>
   public enum TopControlType { First, Second }

   /// <summary>The plan objects a map task adds for one drawing of its map.</summary>
   public interface IMapTemporaryDB
   {
      void AddTempObject(MapPoint point);
   }

   /// <summary>A map that shows a road alignment and the instrument on it.</summary>
   public interface IGCAlignmentBasedMap
   {
      void SetCurrentTSLocation(NLLocation location);
   }

   public interface IGCMap : IGCUIControl
   {
      object MapFrame { get; }
      void AddDrawingOperations(TsIconDrawOperations operations);
   }

   /// <summary>A point drawn on the plan: a dot of its color.</summary>
   public class MapPoint
   {
      public NLLocation Location { get; set; }
      public Color Color { get; set; } = Color.Black;
      public int PointWidth { get; set; } = 5;
      /// <summary>
      /// OnPaint uses the chosen width as a radius: the dot spans 2*w, so the default of 5 draws a
      /// dot 10 pixels across.
      /// </summary>
      public int SelectedWidth { get; set; } = 5;
      public bool SelectFlag { get; set; }
   }

   /// <summary>Draws the instrument (a triangle) at its current location on the plan.</summary>
   public class TsIconDrawOperations
   {
      public TsIconDrawOperations(NLLocation location, IGCUIFactory factory)
      {
         CurrentTsLocation = location;
      }

      public NLLocation CurrentTsLocation { get; set; }

      internal void Draw(Graphics g, Func<NLLocation, PointF> toScreen)
      {
         // With no valid location nothing is drawn, and OnPaint also leaves it out of the bounds.
         if (NLLocation.IsNullOrInvalid(CurrentTsLocation))
            return;
         PointF p = toScreen(CurrentTsLocation);
         // The apex is 8 pixels above the location and the base 6 pixels below it, 14 pixels wide.
         PointF[] triangle = { new PointF(p.X, p.Y - 8), new PointF(p.X - 7, p.Y + 6), new PointF(p.X + 7, p.Y + 6) };
         g.FillPolygon(Brushes.DarkGreen, triangle);
      }
   }

   /// <summary>A plan view, north up, scaled to show all its points and the instrument.</summary>
   public class GCMap : Panel, IGCMap, IMapTemporaryDB
   {
      private const int Border = 20;
      private readonly List<MapPoint> m_points = new List<MapPoint>();
      private readonly List<TsIconDrawOperations> m_operations = new List<TsIconDrawOperations>();
      private bool m_visibleInLayout = true;

      public GCMap()
      {
         DoubleBuffered = true;
         BackColor = Color.White;
         BorderStyle = BorderStyle.FixedSingle;
         Height = 240;
      }

      public object ApplicationData { get; set; }

      public bool VisibleInLayout
      {
         get { return m_visibleInLayout; }
         set { m_visibleInLayout = value; Visible = value; }
      }

      public object MapFrame
      {
         get { return this; }
      }

      public void RefreshDisplay()
      {
         Invalidate();
      }

      public void AddDrawingOperations(TsIconDrawOperations operations)
      {
         m_operations.Add(operations);
         Invalidate();
      }

      public void AddTempObject(MapPoint point)
      {
         // No repaint here; UpdatePlanObjects invalidates once all the points are added.
         m_points.Add(point);
      }

      internal void ClearTempObjects()
      {
         m_points.Clear();
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         List<NLLocation> all = new List<NLLocation>();
         m_points.ForEach(p => all.Add(p.Location));
         m_operations.ForEach(o => all.Add(o.CurrentTsLocation));
         // Invalid locations are dropped before the bounds are taken, so they neither stretch the
         // scale nor get drawn.
         all.RemoveAll(NLLocation.IsNullOrInvalid);
         if (all.Count == 0)
            return;
         double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
         foreach (NLLocation l in all)
         {
            minX = Math.Min(minX, l.x); maxX = Math.Max(maxX, l.x);
            minY = Math.Min(minY, l.y); maxY = Math.Max(maxY, l.y);
         }
         // The larger extent is fitted into the smaller client side less a 20-pixel border on each
         // side. For example, a 300x200 client and points spanning 80 by 40 give (200-40)/80 = 2.
         // An extent under 1 counts as 1, so a single point does not divide by zero.
         double scale = Math.Max(1, Math.Min(ClientSize.Width, ClientSize.Height) - 2 * Border) / Math.Max(Math.Max(maxX - minX, maxY - minY), 1.0);
         double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
         // The bounds' center goes to the client's center, and y is subtracted because screen y
         // grows downward. For example, with center (40,20) and scale 2 on a 300x200 client, the
         // point (80,40) lands at (230,60).
         Func<NLLocation, PointF> toScreen = l => new PointF(ClientSize.Width / 2f + (float)((l.x - cx) * scale), ClientSize.Height / 2f - (float)((l.y - cy) * scale));
         e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
         foreach (MapPoint p in m_points)
         {
            if (NLLocation.IsNullOrInvalid(p.Location))
               continue;
            PointF s = toScreen(p.Location);
            float w = p.SelectFlag ? p.SelectedWidth : p.PointWidth;
            using (SolidBrush brush = new SolidBrush(p.Color))
               e.Graphics.FillEllipse(brush, s.X - w, s.Y - w, 2 * w, 2 * w);
            e.Graphics.DrawEllipse(Pens.DimGray, s.X - w, s.Y - w, 2 * w, 2 * w);
         }
         // The instrument icons are drawn after the points, so they stay on top.
         m_operations.ForEach(o => o.Draw(e.Graphics, toScreen));
      }
   }

   /// <summary>A task whose panel holds its top rows over a plan map of the objects the task adds.</summary>
   public abstract class MapBasedWorkflowTaskWithTopControls : WorkflowPanelTask
   {
      private readonly List<IGCCompoundControl> m_topControls = new List<IGCCompoundControl>();
      private GCMap m_map;

      protected MapBasedWorkflowTaskWithTopControls(IWorkflowArgs args)
         : base(args)
      {
      }

      protected virtual int NumberOfTopControls
      {
         get { return 0; }
      }

      protected IGCMap CurrentMapControl
      {
         get { return m_map; }
      }

      protected virtual void OnInit()
      {
      }

      protected virtual void OnInitMap(IGCMap map)
      {
      }

      protected virtual void OnDestroy()
      {
      }

      protected virtual void OnCancel()
      {
      }

      protected virtual void OnUpdatePlanObjects(IMapTemporaryDB mapTempDB)
      {
      }

      protected virtual void OnUpdateFirstTopControl(IGCCompoundControl topControl, IGCUIFactory UIFactory)
      {
      }

      protected virtual void OnUpdateSecondTopControl(IGCCompoundControl topControl, IGCUIFactory UIFactory)
      {
      }

      /// <summary>
      /// Sealed so subclasses shape the panel only through the hooks, called in this order: OnInit,
      /// one hook per top row, OnInitMap, then OnUpdatePlanObjects. The first row goes to
      /// OnUpdateFirstTopControl, and every later row goes to OnUpdateSecondTopControl.
      /// </summary>
      protected sealed override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
      {
         OnInit();
         m_topControls.Clear();
         for (int i = 0; i < NumberOfTopControls; i++)
         {
            IGCCompoundControl top = UIFactory.CreateCompoundControl();
            if (i == 0)
               OnUpdateFirstTopControl(top, UIFactory);
            else
               OnUpdateSecondTopControl(top, UIFactory);
            m_topControls.Add(top);
            panel.AddControl(top);
         }
         m_map = new GCMap();
         OnInitMap(m_map);
         panel.AddControl(m_map);
         // The map is added last and made the main control with scrolling off, so it takes
         // whatever height the top rows leave.
         panel.SetMainControl(m_map, false);
         UpdatePlanObjects();
         return true;
      }

      protected override void OnDestroyPanel()
      {
         OnDestroy();
         // With the map gone, later UpdatePlanObjects calls return without doing anything.
         m_map = null;
      }

      /// <summary>Draws the map again with the plan objects the task adds now (from any thread).</summary>
      protected void UpdatePlanObjects()
      {
         // The field is read once, so a destroy that sets it to null meanwhile cannot null the map
         // mid-call.
         GCMap map = m_map;
         if (map == null)
            return;
         if (map.InvokeRequired)
         {
            // The call is queued again on the map's thread, where m_map is read afresh, so a panel
            // destroyed meanwhile is skipped.
            map.BeginInvoke((Action)UpdatePlanObjects);
            return;
         }
         map.ClearTempObjects();
         OnUpdatePlanObjects(map);
         map.Invalidate();
      }

      protected void RefreshTopControls(TopControlType[] types)
      {
         foreach (TopControlType type in types)
         {
            // A type past the rows made is skipped; with one top row, Second does nothing.
            if ((int)type >= m_topControls.Count)
               continue;
            Control top = (Control)m_topControls[(int)type];
            if (top.InvokeRequired)
               top.BeginInvoke((Action)top.Refresh);
            else
               top.Refresh();
         }
      }
   }
}
