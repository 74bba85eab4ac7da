/*
 * Gives workflows, tasks and commands one base for reading and writing args data, setting params
 * and showing message boxes through the element's UI factory.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
   /// <summary>What a workflow, its tasks and their commands share: the args, the params and the message boxes.</summary>
   public abstract class WorkflowElement
   {
      public abstract IWorkflowArgs Args { get; }

      public abstract IGCUIFactory GetUIFactory();

      /// <summary>
      /// Data lives on the args, so every element sharing those args sees the same entries.
      /// </summary>
      public object GetData(object key)
      {
         return Args.GetData(key);
      }

      public void SetData(object key, object value)
      {
         Args.SetData(key, value);
      }

      protected void SetParamValue(Param param, NLSmartString value)
      {
         // A null text resets the param rather than storing an empty value; Set also writes
         // persistent params to the settings file.
         param.Set(value == null ? null : value.ToString());
      }

      protected void SetDoubleParamValue(Param param, double value)
      {
         param.Set(value);
      }

      protected void SetIntParamValue(Param param, int value)
      {
         param.Set(value);
      }

      protected void SetBoolParamValue(Param param, bool value)
      {
         param.Set(value);
      }

      protected void SetParamGuidValue(Param param, Guid value)
      {
         param.Set(value);
      }

      protected void ResetParamValue(Param param)
      {
         param.Reset();
      }

      protected virtual NLSmartString MessageTitle
      {
         get { return NLSmartString.Empty; }
      }

      public MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString text, MessageBoxType type)
      {
         IGCUIFactory factory = GetUIFactory();
         if (factory != null)
            return factory.ShowMessageBox(title, text, type);
         // With no UI factory nothing is shown: a yes/no question counts as Yes and any other box
         // as OK.
         return type == MessageBoxType.YesNo ? MessageBoxResultType.Yes : MessageBoxResultType.OK;
      }

      public MessageBoxResultType ShowMessageBox(NLSmartString text, MessageBoxType type)
      {
         // Uses MessageTitle, which is empty unless a subclass overrides it; commands use their
         // task's name.
         return ShowMessageBox(MessageTitle, text, type);
      }

      public MessageBoxResultType ShowErrorMessage(NLSmartString text)
      {
         return ShowMessageBox(text, MessageBoxType.OK);
      }

      public MessageBoxResultType ShowInfoMessage(NLSmartString text)
      {
         return ShowMessageBox(text, MessageBoxType.OK);
      }

      public MessageBoxResultType ShowYesNoMessage(NLSmartString text)
      {
         return ShowMessageBox(text, MessageBoxType.YesNo);
      }

      /// <summary>A yes/no question whose buttons read yesText/noText; the answer for yesText is Yes.</summary>
      public MessageBoxResultType ShowYesNoMessage(NLSmartString text, NLSmartString yesText, NLSmartString noText)
      {
         // The choice texts are appended to the message below a blank line; the box itself is
         // still a plain YesNo one.
         return ShowMessageBox(NLSmartString.FromFixedText(text + Environment.NewLine + Environment.NewLine + "Yes: " + yesText + "   No: " + noText), MessageBoxType.YesNo);
      }
   }
}
