/*
 * Numeric codes for the UI layer: control property ids, event payload kinds, control events,
 * property value kinds and binding interface kinds. Members carry explicit values, so their
 * numeric meaning does not depend on declaration order, and inserting a member without a value
 * would not shift the others.
 */
using System;
using DataDictionary;

namespace Clarion.ASL
{
   [Serializable]
   public enum UIControlProperties
   {
      /// <summary>
      /// Property ids are not contiguous: 22 to 29, 31 and 33 to 99 are unused, and although
      /// Command (101) is declared first, Host at 100 starts the upper range.
      /// </summary>
      PropUnknown = -1,
      PropWidth = 1,
      PropHeight = 2,
      PropRequest = 3,
      PropResponse = 4,
      PropState = 5,
      PropStateName = 6,
      PropThread = 7,
      PropVisible = 8,
      PropEnabled = 9,
      PropResizable = 10,
      PropCentered = 11,
      PropDesignMode = 12,
      PropIID = 13,
      PropCaption = 14,
      PropOriginalCaption = 15,
      PropName = 16,
      PropIsDirty = 17,
      PropIsValid = 18,
      PropHandle = 19,
      PropIsCanceled = 20,
      PropIsOpen = 21,
      PropRectangle = 30,
      PropInstance = 32,
      PropCommand = 101,
      PropHost = 100,
      PropClose = 102,
      PropRefresh    = 103,
      PropUpdate     = 104,
      PropFocus      = 105,
      PropInvoke     = 106,
      PropIconized   = 107,
      PropNetReady   = 108,
      PropNetFinished = 109,
      PropRedrawToolbar     = 110,
      PropToolbarColor      = 111,
      PropToolbarGradientFromColor = 112,
      PropToolbarGradientToColor   = 113,
      PropToolbarHeight = 114,
      PropToolbarIconSize   = 115
   }

   [Serializable]
   public enum UIEventTypes
   {
      /// <summary>
      /// EvTypeVoid through EvTypeBinding run 0 to 6 in the same order as Fire through FireBinding
      /// on IUIEventInvoker; only the error marker is negative.
      /// </summary>
      EvTypeError = -1,
      EvTypeVoid = 0,
      EvTypeLong = 1,
      EvTypeLong2 = 2,
      EvTypeString = 3,
      EvTypeString2 = 4,
      EvTypeLongString = 5,
      EvTypeBinding = 6
   }

   [Serializable]
   public enum UIControlEvents
   {
      EvUnknown = -1,
      /// <summary>
      /// EvFirst shares 0 with EvWindowEvent and EvLast shares 24 with EvHideGenMsgWindow, so a
      /// check from EvFirst to EvLast spans every named event; 16 to 19 are unassigned inside that
      /// range.
      /// </summary>
      EvFirst = 0,
      EvWindowEvent = 0,
      EvConnect = 1,
      EvDisconnect = 2,
      EvWindowOpened = 3,
      EvCloseWindow = 4,
      EvHideWindow = 5,
      EvDisableWindow = 6,
      EvCaptionChanged = 7,
      EvNotifyNewSize = 8,
      EvDesignModeSelectParent = 9,
      EvIsDirtyChanged = 10,
      EvIsValidChanged = 11,
      EvSelectParent = 12,
      EvActivateParent = 13,
      EvShowHelp = 14,
      EvWriteToOutput = 15,
      EvStartGenMsgWindow = 20,
      EvSetGenMsgText = 21,
      EvSetGenMsgTitle = 22,
      EvCloseGenMsgWindow = 23,
      EvHideGenMsgWindow = 24,
      EvLast = 24
   }

   [Serializable]
   public enum UIPropertyTypes
   {
      PropTypeBoolean = 1,
      PropTypeInteger = 2,
      PropTypeString = 3,
      PropTypePointer = 4,
      PropTypeRect = 5
   }

   [Serializable]
   public enum UIBindingInterfaceKind
   {
      /// <summary>
      /// UI_Unknown is 0, so a zero-initialized field of this type reads as unknown.
      /// </summary>
      UI_Unknown = 0,
      UI_NetBinding = 1,
      UI_AutomationControlManager = 2,
      UI_NetDialogService = 3,
      UI_DialogManager = 4,
      UI_ViewContentManager = 5,
      UI_AppMainWindowControl = 6,
      UI_TemplateRegistryControl = 7,
      UI_ApplicationOptionsControl = 8,
      UI_EditModuleControl = 9,
      UI_EditProcedureControl = 10
   }

}
