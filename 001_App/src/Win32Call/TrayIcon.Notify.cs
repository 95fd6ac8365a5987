using System;
using System.Threading;
using App.Messaging;

namespace Win32Call
{
/// <summary>
/// The notification-area side of the tray icon: loading the icon from the module and handing it to
/// the shell through Shell_NotifyIcon.
/// </summary>
internal partial class TrayIcon
      {
      /// <summary>
      /// The message the shell sends the owner window for a mouse action on the icon (WM_APP + 1);
      /// lParam holds the mouse message. MainWdw.WndProc answers it.
      /// </summary>
      public const int m_CallbackMessage = 0x8001;
      /// <summary>
      /// Icon resource of the module that MakeIcon draws the state onto (32x32).
      /// </summary>
      public const int m_IconResourceId = 1180;

      protected const uint NIM_ADD = 0;
      protected const uint NIM_MODIFY = 1;
      protected const uint NIM_DELETE = 2;
      protected const uint NIF_MESSAGE = 0x01;
      protected const uint NIF_ICON = 0x02;
      protected const uint NIF_TIP = 0x04;

      /// <summary>
      /// Loads the template icon from the module and puts the icon into the notification area of the
      /// window, in place of one it had there (the shell may have lost it). Reloads come at most once
      /// per reload period. Returns true when the icon is in the tray.
      /// </summary>
      public bool ReloadIcon(Int64 hInst, Int64 hWnd)
         {
         bool bResult = false;
         if(m_pIconReloadTimer.Done == false)
            return bResult;
         m_pIconReloadTimer.RestartNow();
         try
            {
            StopAnimation();
            Monitor.Enter(m_pHeadMonitor);
            try
               {
               // A failed delete is fine: the icon is gone from the tray either way.
               if(m_Active == true)
                  RemoveIconFromTray();
               m_Active = false;
               m_Initialized = false;
               m_hInst = hInst;
               m_hWnd = hWnd;
               m_pIconTemplate = DisposeIcon(m_pIconTemplate);
               IntPtr hIcon = NativeMethods.LoadImage(new IntPtr((int)hInst), new IntPtr(m_IconResourceId), NativeMethods.IMAGE_ICON, 32, 32, 0);
               m_pIconTemplate = CreateIconFromHandle(hIcon);
               if(m_IconHoverText.Length == 0)
                  m_IconHoverText = AppEnvironment.AppName;
               SetIcon((int)NIM_ADD, null);
               m_Active = true;
               }
            finally
               {
               Monitor.Exit(m_pHeadMonitor);
               }
            if(IsAnimatedIcon() == true)
               StartAnimation();
            bResult = true;
            }
         catch(MyAppException)
            {
            }
         catch(Exception e)
            {
            new MyAppException(MyAppException.SetWarning(4507), "TrayIcon::ReloadIcon()", e);
            }
         TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Verbose, "TrayIcon::ReloadIcon(): {0} {1}", bResult.ToString(), this.Dump());
         return bResult;
         }

      /// <summary>
      /// Draws the icon for the current state (MakeIcon) and hands it with the tip to the shell with
      /// the Shell_NotifyIcon message given: 0 adds the icon, 1 changes it. A null tip keeps the
      /// current one. Runs on the UI thread and on the animation timer, so one at a time.
      /// </summary>
      protected unsafe void SetIcon(int NotifyMessage, String pHoverText)
         {
         Monitor.Enter(m_pHeadMonitor);
         try
            {
            if(pHoverText != null)
               m_IconHoverText = pHoverText;
            MakeIcon();

            _NOTIFYICONDATAA Data = MakeNotifyData();
            Data.uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP;
            Data.uCallbackMessage = (uint)m_CallbackMessage;
            Data.hIcon = (HICON__*)m_pIconToPaint.Handle.ToPointer();
            // The tip is ANSI text of at most 63 characters and its terminating zero.
            Module.CopyStringToBuffer(m_IconHoverText, Data.szTip, 64);

            if(Module.Shell_NotifyIconA((uint)NotifyMessage, &Data) == 0)
               throw new MyAppException(4506, m_pIconErrMsg);
            m_Initialized = true;
            }
         finally
            {
            Monitor.Exit(m_pHeadMonitor);
            }
         }

      /// <summary>
      /// Stops the animation timer and waits, at most one animation period, for a frame being drawn
      /// to finish, so no frame of the old state or from disposed icons follows.
      /// </summary>
      protected void StopAnimation()
         {
         m_Animated = false;
         StopTimer();
         CountdownTimer pWait = new CountdownTimer((uint)m_AnimationPeriodMsec, true);
         while((m_AnimationHandlerActive == true) && (pWait.Done == false))
            Thread.Sleep(10);
         return;
         }

      protected unsafe void RemoveIconFromTray()
         {
         Monitor.Enter(m_pHeadMonitor);
         try
            {
            _NOTIFYICONDATAA Data = MakeNotifyData();
            Module.Shell_NotifyIconA(NIM_DELETE, &Data);
            }
         finally
            {
            Monitor.Exit(m_pHeadMonitor);
            }
         }

      /// <summary>
      /// The record naming this icon to the shell: owner window and id.
      /// </summary>
      protected unsafe _NOTIFYICONDATAA MakeNotifyData()
         {
         _NOTIFYICONDATAA Data = new _NOTIFYICONDATAA();
         Data.cbSize = (uint)sizeof(_NOTIFYICONDATAA);
         Data.hWnd = (HWND__*)m_hWnd;
         Data.uID = (uint)m_Id;
         return Data;
         }
      }

}
