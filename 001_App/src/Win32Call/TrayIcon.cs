/*
 * Draws and animates a status icon for the system tray and shows its right-click menu through
 * native Win32 calls. NativeMethods wraps the user32 functions, and TrayIcon keeps the current
 * activity, warning and connection state. ChangeIcon records a new state, stops any animation,
 * repaints through SetIcon, and restarts a 500 ms timer when the state calls for animation.
 * MakeIcon builds each frame by painting fixed line tables, filled once by the static constructor,
 * over a copy of the template icon. Static fields hold the shared TrayIcon and the Active and
 * Initialized flags that gate ChangeIcon, RemoveIcon and the timer callback.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using App.Messaging;

namespace Win32Call
{
/// <summary>
/// P/Invoke declarations for user32. The A entry points take ANSI text, which is why MakeMenu
/// marshals its strings with StringToHGlobalAnsi.
/// </summary>
internal static class NativeMethods
      {
      public const uint MF_STRING = 0x0000;
      /// <summary>
      /// These are menu flags for AppendMenu's uFlags. MF_GRAYED combined with MF_DISABLED shows a
      /// sub-item greyed and unselectable.
      /// </summary>
      public const uint MF_GRAYED = 0x0001;
      public const uint MF_DISABLED = 0x0002;
      public const uint MF_POPUP = 0x0010;
      public const uint MF_SEPARATOR = 0x0800;
      public const uint TPM_LEFTALIGN = 0x0000;
      public const uint WM_NULL = 0x0000;
      public const uint IMAGE_ICON = 1;

      [DllImport("user32.dll")]
      public static extern bool DestroyIcon(IntPtr hIcon);

      [DllImport("user32.dll")]
      public static extern IntPtr CreatePopupMenu();

      [DllImport("user32.dll")]
      public static extern bool SetForegroundWindow(IntPtr hWnd);

      [DllImport("user32.dll", EntryPoint = "AppendMenuA")]
      public static extern bool AppendMenu(IntPtr hMenu, uint uFlags, IntPtr uIDNewItem, IntPtr lpNewItem);

      [DllImport("user32.dll")]
      public static extern bool TrackPopupMenu(IntPtr hMenu, uint uFlags, int x, int y, int nReserved, IntPtr hWnd, IntPtr prcRect);

      [DllImport("user32.dll", EntryPoint = "PostMessageA")]
      public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

      /// <summary>
      /// The resource id is passed as an IntPtr in the name slot, which is the integer-resource
      /// form that LoadImage accepts. A fuLoad of 0 loads from the module given by hInst.
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "LoadImageA")]
      public static extern IntPtr LoadImage(IntPtr hInst, IntPtr name, uint type, int cx, int cy, uint fuLoad);
      }

internal partial class TrayIcon
      {
      /// <summary>
      /// Command ids for the tray menu. Top-level entries get 900 plus their index, except the
      /// last, which gets 900 plus the entry count. Workmode sub-items get 910 plus their index.
      /// </summary>
      public const int m_MenuBaseId = 900;
      public const int m_RunMenuBaseId = 910;
      protected static Object m_pHeadMonitor = new Object();
      /// <summary>
      /// Dedicated trace switch, raised to Max by every constructor. GetTraceSwitch uses it only
      /// when Mode_TrayIconTrace is on.
      /// </summary>
      protected static QTraceSwitch m_pTS = new QTraceSwitch("Icon", "");
      protected static String m_pIconErrMsg = "Tray icon error.";
      protected static TrayIcon m_pTrayIcon = null;
      /// <summary>
      /// These flags are static, so they describe the tray as a whole. Each new TrayIcon resets
      /// both to false, and Ready needs m_Initialized plus a stored Tray instance.
      /// </summary>
      protected static bool m_Active=false, m_Initialized=false;

      /// <summary>
      /// Takes over a native icon handle and throws 4502 on a zero handle. Otherwise it wraps the
      /// handle, keeps a clone, disposes the wrapper and destroys the handle. The caller keeps only
      /// the returned clone, which callers here release with DisposeIcon.
      /// </summary>
      public static Icon CreateIconFromHandle(IntPtr IconHandle)
         {
         Icon pResult;
         if(IconHandle == IntPtr.Zero)
            throw new MyAppException(4502, m_pIconErrMsg);
         pResult = Icon.FromHandle(IconHandle);
         Icon pClone = (Icon)pResult.Clone();
         pResult.Dispose();
         NativeMethods.DestroyIcon(IconHandle);
         return pClone;
         }
      /// <summary>
      /// Destroys the native handle, disposes the Icon and returns null, so callers can clear a
      /// field in one statement, as in m_pIconToPaint = DisposeIcon(m_pIconToPaint). Null input
      /// simply returns null.
      /// </summary>
      public static Icon DisposeIcon(Icon pIcon)
         {
         if(pIcon != null)
            {
            IntPtr pHandle = pIcon.Handle;
            NativeMethods.DestroyIcon(pHandle);
            pIcon.Dispose();
            }
         return null;
         }

      // Constructor/destructor.
      public TrayIcon(Int64 hInst, Int64 hWnd, bool EnbAnimation)
         {
         m_pTS.Level = QTraceLevel.Max;
         m_pIconTemplate = null;
         m_pIconToPaint = null;
         m_IconHoverText = String.Empty;
         m_pIconReloadTimer = new CountdownTimer(100, false);
         m_hInst = hInst;
         m_hWnd = hWnd;
         m_EnbAnimation = EnbAnimation;
         m_AnimationIndex = 0;
         m_AnimationHandlerActive = false;
         m_Active = false;
         m_Initialized = false;
         String Temp;
         if(ReloadIcon(hInst, hWnd) == true)
            Temp = String.Empty;
         else
            Temp = "not ";
         TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TrayIcon::TrayIcon(): Icon {0}created.", Temp);
         return;
         }
     
      /// <summary>
      /// Copies the texts of an existing ContextMenu into plain arrays for MakeMenu. Items 0, 1, 2
      /// and 4 become the four top-level entries, and the children of item 1 become the submenu
      /// along with their Enabled flags. The menu therefore needs at least five items.
      /// </summary>
      public void ShowMenu(System.Windows.Forms.ContextMenu ContextMenu_Tray, Point position)
         {
         int i;
         String[] MenuItem=new String[4];
         int NumSubMenus = ((Menu)ContextMenu_Tray.MenuItems[1]).MenuItems.Count;
         String[] subMenuItems = new String[NumSubMenus];
         bool[] subMenuItemsEnabled = new bool[NumSubMenus];
         subMenuItemsEnabled.Initialize();

         MenuItem[0] = ContextMenu_Tray.MenuItems[0].Text;
         MenuItem[1] = ContextMenu_Tray.MenuItems[1].Text;
         MenuItem[2] = ContextMenu_Tray.MenuItems[2].Text;
         MenuItem[3] = ContextMenu_Tray.MenuItems[4].Text;
         for(i = 0;i<NumSubMenus;++i)
            {
            subMenuItems[i]=((Menu)ContextMenu_Tray.MenuItems[1]).MenuItems[i].Text;
            subMenuItemsEnabled[i]=((Menu)ContextMenu_Tray.MenuItems[1]).MenuItems[i].Enabled;
            }
         MakeMenu(MenuItem, subMenuItems, subMenuItemsEnabled, position);
         return;
         }
     
      /// <summary>
      /// Returns false without changing anything while the tray is not Active. When Initialized and
      /// neither the three state values nor the hover text differ, it returns true at once;
      /// otherwise it stores the state, repaints through SetIcon(1, pHoverText) and animates if
      /// IsAnimatedIcon agrees. Exceptions never leave it (non-MyAppException ones become warning
      /// 4501), and the finally block clears m_Initialized on every false result, so the next call
      /// repaints even with unchanged state.
      /// </summary>
      public bool ChangeIcon(int ActivityState, int WarningLevel, int DSSts, String pHoverText)
         {
         bool bResult = false;
         try
            {
            if(m_Active==false)
               return bResult;
            Debug.Assert((pHoverText != null), "TrayIcon::ChangeIcon(): Missing Hover Text");
            // Release builds skip the assert, so a null text falls back to the application name.
            if(pHoverText == null)
               pHoverText = AppEnvironment.AppName;

            bool IconChange = ((m_ActivityState!=ActivityState)||(m_WarningLevel!=WarningLevel)||(m_DSState!=DSSts))?true:false;
            bool TipChange = (String.Compare(m_IconHoverText, pHoverText)!=0)?true:false;
            if((m_Initialized==true)&&(IconChange==false)&&(TipChange==false))
               {
               bResult = true;
               return bResult;
               }
            TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "TrayIcon::ChangeIcon(): IconStateChange:{0}, TipChange:{1} {2}",IconChange.ToString(), TipChange.ToString(), this.Dump());

            m_ActivityState = ActivityState;
            m_WarningLevel = WarningLevel;
            m_DSState = DSSts;
            StopAnimation();
            SetIcon(1, pHoverText);

            // Only states that IsAnimatedIcon accepts get the timer; every other state resets the
            // frame index to 0.
            if(IsAnimatedIcon() == true)
               StartAnimation();
            else
               m_AnimationIndex = 0;

            bResult = true;
            }
         catch(MyAppException)
            {
            }
         catch(Exception e)
            {
            new MyAppException(MyAppException.SetWarning(4501), "TrayIcon::ChangeIcon()", e);
            }
         finally
            {
            if(bResult != true)
               m_Initialized = false;
            }
         return bResult;
         }

      /// <summary>
      /// Does nothing unless Active. It clears m_Initialized first, so a timer tick arriving
      /// meanwhile bails out in TrayIconCallback, then stops the animation, takes the icon off the
      /// tray, clears Active and releases both icons.
      /// </summary>
      public void RemoveIcon()
         {
         if(m_Active==true)
            {
            TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "TrayIcon::RemoveIcon(): Entry {0}", this.Dump());
            m_Initialized = false;
            StopAnimation();
            RemoveIconFromTray();
            m_Active = false;
            m_pIconTemplate = DisposeIcon(m_pIconTemplate);
            m_pIconToPaint = DisposeIcon(m_pIconToPaint);
            TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "TrayIcon::RemoveIcon(): Exit {0}", this.Dump());
            }
         return;
         }

      /// <summary>
      /// Builds a one-line state summary for the trace calls, reporting the timer only as None or
      /// Defined and the window handle in hex.
      /// </summary>
      protected String Dump()
         {
         String s;
         StringBuilder pDumpString = new StringBuilder(128);
         pDumpString.Append("TrayIcon");
         pDumpString.AppendFormat(" Active:{0}", Active.ToString());
         pDumpString.AppendFormat(" Initialized:{0}", m_Initialized.ToString());
         pDumpString.AppendFormat(" ActivitySt:{0}", m_ActivityState.ToString());
         pDumpString.AppendFormat(" DSSt:{0}", m_DSState.ToString());
         pDumpString.AppendFormat(" Animated:{0}", m_Animated.ToString());
         if(m_trayIconTimer == null)
            s = "None";
         else
            s = "Defined";
         pDumpString.AppendFormat(" Timer:{0}", s);
         pDumpString.AppendFormat(" hWnd:0x{0}", m_hWnd.ToString("X"));
         return pDumpString.ToString();
         }
      
      /// <summary>
      /// Sends tray traces to the dedicated Icon switch when Mode_TrayIconTrace is on, and to the
      /// shared utility switch otherwise. The setting is read on every call.
      /// </summary>
      protected QTraceSwitch GetTraceSwitch()
         {
         QTraceSwitch pTS;
         if(Settings.CurrentSettings.InternalSettings.Mode_TrayIconTrace == true)
            pTS = m_pTS;
         else
            pTS = TraceLog.UtilSwitch;
         return pTS;
         }
      
      /// <summary>
      /// Builds a native popup menu from the texts, shows it at position for m_hWnd, and the chosen
      /// entry reaches that window as a command with its id. Every entry except the last is added
      /// in order, with entry 1 turned into a submenu; a separator and the last entry follow. With
      /// four texts, entries 0, 2 and 3 get ids 900, 902 and 904, and sub-items get ids from 910
      /// up.
      /// </summary>
      protected void MakeMenu(String[] MenuItem, String[] subMenuItems, bool[] subMenuItemsEnabled, Point position)
         {
         TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Verbose, "TrayIcon::MakeMenu(): Entry {0}", this.Dump());
         int i;
         IntPtr hWnd = new IntPtr((int)m_hWnd);
         IntPtr mp = NativeMethods.CreatePopupMenu();
         // Bringing the owner window to the foreground before tracking lets the menu close when
         // the user clicks elsewhere.
         NativeMethods.SetForegroundWindow(hWnd);
         IntPtr p2;

         for(i = 0;i<(MenuItem.Length-1);++i)
            {
            // Each ANSI copy is freed right after AppendMenu, which copies the text into the menu.
            IntPtr p0 = Marshal.StringToHGlobalAnsi(MenuItem[i]);
            if(i==1) // "Workmodes" with Submenu and enabled Items
               {
               p2 = NativeMethods.CreatePopupMenu();
               int nsME=0;
               while(nsME<subMenuItems.Length) 
                  {
                  IntPtr p1 = Marshal.StringToHGlobalAnsi(subMenuItems[nsME]);
                  // Disabled sub-items are shown greyed and cannot be chosen, mirroring each
                  // managed item's Enabled flag.
                  uint Flags = (subMenuItemsEnabled[nsME]==true)?NativeMethods.MF_STRING:(NativeMethods.MF_GRAYED|NativeMethods.MF_DISABLED);
                  NativeMethods.AppendMenu(p2, Flags, new IntPtr(nsME+m_RunMenuBaseId), p1);
                  Marshal.FreeHGlobal(p1);
                  ++nsME;
                  }
               // With MF_POPUP, the submenu handle goes in the id slot and the submenu hangs under
               // entry 1's text.
               NativeMethods.AppendMenu(mp, NativeMethods.MF_POPUP, p2, p0);
               }
            else
               NativeMethods.AppendMenu(mp, NativeMethods.MF_STRING, new IntPtr(i+m_MenuBaseId), p0);
            Marshal.FreeHGlobal(p0);
            }

         // Now, create menu end.
         NativeMethods.AppendMenu(mp, NativeMethods.MF_SEPARATOR, IntPtr.Zero, IntPtr.Zero);

         // After the loop, i equals MenuItem.Length-1, so this is the last text.
         IntPtr p = Marshal.StringToHGlobalAnsi(MenuItem[i]);
         NativeMethods.AppendMenu(mp, NativeMethods.MF_STRING, new IntPtr(m_MenuBaseId+MenuItem.Length), p);
         Marshal.FreeHGlobal(p);
         NativeMethods.TrackPopupMenu(mp, NativeMethods.TPM_LEFTALIGN, position.X, position.Y, 0, hWnd, IntPtr.Zero);
         // Posting WM_NULL after tracking is the usual companion to SetForegroundWindow, so that a
         // later tray menu opens and closes normally.
         NativeMethods.PostMessage(hWnd, NativeMethods.WM_NULL, IntPtr.Zero, IntPtr.Zero);
         return;
         }

      // Callbacks
      protected void TrayIconCallback(Object o)
         {
         try
            {
            m_AnimationHandlerActive = true;
            TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "TrayIcon::TrayIconCallback(): Entry {0}", this.Dump());
            if(m_Animated==false)
               {
               TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "TrayIcon::TrayIconCallback(): Animation off, exiting. {0}", this.Dump());
               return;
               }
            if(m_Initialized==false)  // Bail if not ready
               return;

            SetIcon(1, null);
            m_AnimationIndex += 1;
            if(m_AnimationIndex >= m_nAnimationStates)
               m_AnimationIndex = 0;
            }
         catch(MyAppException)
            {
            }
         catch(Exception e)
            {
            new MyAppException(MyAppException.SetWarning(4514), "TrayIcon::TrayIconCallback()", e);
            }
         finally
            {
            m_AnimationHandlerActive = false;
            }
         return;
         }

      /// <summary>
      /// Marks the icon as animated and starts a thread-pool timer whose first tick and period are
      /// both 500 ms. That gives two frames per second, so a full cycle of 6 frames takes 3
      /// seconds.
      /// </summary>
      protected void StartAnimation()
         {
         m_Animated = true;
         m_trayIconTimer = new System.Threading.Timer(TrayIconCallback,null, 500 ,500);
         return;
         }
      /// <summary>
      /// Reschedules an existing timer to 500 ms, and creates one only when none exists.
      /// </summary>
      protected void StartTimer()
         {
         if(m_trayIconTimer==null)
            m_trayIconTimer = new System.Threading.Timer(TrayIconCallback,null, 500 ,500);
         else
            m_trayIconTimer.Change(500,500);
         return;
         }

      /// <summary>
      /// Change(-1,-1) halts further ticks before disposing, and the field is nulled so StartTimer
      /// and Dump see no timer.
      /// </summary>
      protected void StopTimer()
         {
         if(m_trayIconTimer!=null)
            {
            m_trayIconTimer.Change(-1,-1);
            m_trayIconTimer.Dispose();
            m_trayIconTimer = null;
            }
         return;
         }

      /// <summary>
      /// Works like StopTimer but without the explicit halt first.
      /// </summary>
      protected void DisposeTimer()
         {
         if(m_trayIconTimer!=null)
            {
            m_trayIconTimer.Dispose();
            m_trayIconTimer = null;
            }
         return;
         }

      /// <summary>
      /// Returns true only when animation was enabled at construction and either m_DSState is 1 or
      /// activity bit 4 or 8 is set. These are the conditions under which MakeIcon can draw a frame
      /// that uses m_AnimationIndex. For example, activity 6 contains bit 4 and animates, while
      /// activity 2 alone does not.
      /// </summary>
      protected bool IsAnimatedIcon()
         {
         bool bResult = false;

         if(m_EnbAnimation == true)
            if ((m_DSState == 1)||((m_ActivityState & 4)!=0)||((m_ActivityState & 8)!=0))
               bResult = true;

         return bResult;
         }

      /// <summary>
      /// Renders the current state into m_pIconToPaint. It copies the template to a bitmap, fills
      /// the folder lines, adds a warning symbol and at most one activity overlay, then turns the
      /// bitmap into a new icon and releases the previous one. It throws 4503 without a template
      /// and 4504 on a zero handle; other failures become 4505 carrying Stage, so Stage:3 means
      /// drawing the folder lines failed.
      /// </summary>
      protected void MakeIcon()
         {
         int i;
         int Stage = 0; // Error stages (used to track anomolies)
         try
            {
            if(m_pIconTemplate==null)
               throw new MyAppException(4503, m_pIconErrMsg);
            Bitmap pBitmap = m_pIconTemplate.ToBitmap();
            ++Stage;
            // The top-left pixel is taken as the background colour, so every pixel of that colour
            // becomes transparent.
            Color pTransparent = pBitmap.GetPixel(0,0);
            pBitmap.MakeTransparent(pTransparent);
            ++Stage;
            Graphics pGraphics = Graphics.FromImage(pBitmap);

            // Warning levels 1 and 2 give a yellow folder; 0, negative values and anything above 2
            // give green.
            Color cFolder = ((m_WarningLevel>0)&&(m_WarningLevel<=2))?m_FolderFillYellowColor:m_FolderFillGreenColor;
            ++Stage;
            Pen FolderPen = new Pen(cFolder, 1);
            for(i = 0;i<m_FolderFillLines.Length;++i)
               pGraphics.DrawLine(FolderPen, m_FolderFillLines[i].X1, m_FolderFillLines[i].Y1, m_FolderFillLines[i].X2, m_FolderFillLines[i].Y2);
            FolderPen.Dispose();
            ++Stage;
            
            // Level 0 draws a white check mark and level 2 a red exclamation. Level 1 keeps only
            // the yellow folder, and any other value draws no symbol.
            switch(m_WarningLevel)
               {
               case 0:
                  // Draw our checkmark icon
                  {
                  Pen CheckMark = new Pen(m_CheckMarkColor, 2);
                  for(i = 0;i<m_CheckMarkLines.Length;++i)
                     pGraphics.DrawLine(CheckMark, m_CheckMarkLines[i].X1, m_CheckMarkLines[i].Y1, m_CheckMarkLines[i].X2, m_CheckMarkLines[i].Y2);
                  CheckMark.Dispose();
                  }
                  break;
               case 1:
                  break;
               case 2:
                  // Draw our exclamation point icon
                  {
                  Pen Exclamation = new Pen(m_ExclamationColor, 2);
                  for(i = 0;i<m_ExclamationLines.Length;++i)
                     pGraphics.DrawLine(Exclamation, m_ExclamationLines[i].X1, m_ExclamationLines[i].Y1, m_ExclamationLines[i].X2, m_ExclamationLines[i].Y2);
                  Exclamation.Dispose();
                  }
                  break;
               }
            ++Stage;

            // The overlays are exclusive and are checked in this order: activity bits 4 or 8
            // (moving dots), bit 2 (red crossed circle), m_DSState 1 (rotating arc), then
            // m_DSState 3 or more (small red X).
            if((m_ActivityState & (4 | 8))!=0)
               {
               bool Up = false;
               // Bit 4 wins when both 4 and 8 are set and moves the run left to right; bit 8 alone
               // runs it from the right.
               if((m_ActivityState & 4)!=0)
                  {
                  Up = true;
                  }
               else
               if((m_ActivityState & 8)!=0)
                  {
                  Up = false;
                  }

               // For a 32-pixel-wide bitmap, SegWidth is 32/6 = 5. At frame 2, the run starts at
               // column 2*5+1 = 11 when moving up, or (5-2)*5+1 = 16 when moving down.
               int SegWidth = pBitmap.Width/m_nAnimationStates;
              int yPosition = 1;
               int CurPosition;
               if(Up==true)
                  CurPosition = (m_AnimationIndex * SegWidth)+yPosition;
               else
                  CurPosition = ((((m_nAnimationStates-1)-m_AnimationIndex) * SegWidth))+yPosition;

               // SetPixel takes the column first and then the row, so six white pixels are set on
               // row 29 at columns CurPosition to CurPosition+5. A bitmap too small for that makes
               // SetPixel throw, which surfaces as 4505.
               int xPosition = 29;

               for(i = 0;i<m_nAnimationStates;++i)
                  {
                  pBitmap.SetPixel(i+CurPosition, xPosition, Color.White);
                  }
               }
            else
            if((m_ActivityState & 2)!=0)
               {
               Pen xLine = new Pen(Color.Red,2);

               // Draws a red circle in the 3..27 square, crossed by a diagonal from the top-left.
               pGraphics.DrawEllipse(xLine, 3,3, 24,24);
               Point p1 = new Point(3,3);
               Point p2 = new Point(26,26);
               pGraphics.DrawLine(xLine, p1, p2);
               xLine.Dispose();
               }
            else
            if(m_DSState == 1)
               {
               Pen CirclePen = new Pen(m_ConnectingColor,3);

               // Each frame rotates the 120-degree arc by 360/6 = 60 degrees. Sweep is the start
               // angle, so frame 3 draws from 180 to 300 degrees inside the 13x13 box at the lower
               // left.
               int ArcStep = 360/m_nAnimationStates;
               int Sweep = m_AnimationIndex*ArcStep;
               pGraphics.DrawArc(CirclePen, 1,19,13,13, Sweep , 120);
               CirclePen.Dispose();
               }
            else
            if(m_DSState >= 3)
               {
               // Draws two red diagonals forming an X in the bottom-left corner; m_DSState values
               // 0 and 2 draw no overlay here.
               Pen xPen = new Pen(m_XColor, 1);
               for(i = 0;i<m_XLines.Length;++i)
                  pGraphics.DrawLine(xPen, m_XLines[i].X1, m_XLines[i].Y1, m_XLines[i].X2, m_XLines[i].Y2);
               xPen.Dispose();
               }
            ++Stage;
            pGraphics.Dispose();
            ++Stage;

            // This is dog ugly, but .NET does not support icon manipulation at the present, so we are making
            // a tmp icon for our animated icon so we can drawn on it. This avoids most of the flicker there is
            // when overwriting pixels on the actual icon at 2 frames per second.
            IntPtr hIcon = pBitmap.GetHicon();
            pBitmap.Dispose();
            ++Stage;
            // The previous frame is released only after the new handle exists, and
            // CreateIconFromHandle then destroys hIcon, keeping its managed clone.
            m_pIconToPaint = DisposeIcon(m_pIconToPaint);
            ++Stage;
            // Update the Tray Icon
            if(hIcon==IntPtr.Zero)
               throw new MyAppException(4504, m_pIconErrMsg);
            m_pIconToPaint = CreateIconFromHandle(hIcon);
            ++Stage;
            }
         catch(MyAppException)
            {
            throw;
            }
         catch(Exception e)
            {
            throw new MyAppException(4505, String.Format("{0} Stage:{1}", m_pIconErrMsg, Stage.ToString()), e);
            }
         }
      
      /// <summary>
      /// Holds the single shared TrayIcon; Ready reports false until it is set.
      /// </summary>
      public static TrayIcon Tray
         {
         get 
            {
            return m_pTrayIcon;
            }
         set 
            {
            m_pTrayIcon = value;
            }
         }

      public static bool Active
         {
         get 
            {
            return m_Active;
            }
         }
      
      /// <summary>
      /// RemoveIcon, or any ChangeIcon call that returns false, makes this false by clearing
      /// m_Initialized.
      /// </summary>
      public static bool Ready
         {
         get 
            {
            bool bResult;
            if((m_pTrayIcon!=null) && (m_Initialized == true))
               bResult = true;
            else
               bResult = false;
            return bResult;
            }
         }

      // Class Data
      private const int m_nAnimationStates = 6; 
      private const int m_AnimationPeriodMsec = 3000;

      public Int32 m_Id;
      public Int64 m_hInst;
      /// <summary>
      /// Raw handle of the window that owns the menu and receives its commands; MakeMenu wraps it
      /// for the native calls.
      /// </summary>
      public Int64 m_hWnd;
      /// <summary>
      /// Null when no animation timer exists; StopTimer and DisposeTimer reset it to null.
      /// </summary>
      public System.Threading.Timer m_trayIconTimer;
      
      /// <summary>
      /// Bit flags in which 2, 4 and 8 select the MakeIcon overlays and, for 4 and 8, animation.
      /// </summary>
      private int m_ActivityState;
      private int m_WarningLevel;
      private int m_DSState;
      private bool m_EnbAnimation;
      private bool m_Animated;
      /// <summary>
      /// Current frame, from 0 to 5, advanced by TrayIconCallback after each paint.
      /// </summary>
      private int m_AnimationIndex;
      /// <summary>
      /// Source image for MakeIcon. Each frame starts from a fresh bitmap copy of it, so it is
      /// never drawn on.
      /// </summary>
      private Icon m_pIconTemplate;
      /// <summary>
      /// Last rendered frame, owned by this object and released through DisposeIcon before it is
      /// replaced.
      /// </summary>
      private Icon m_pIconToPaint;
      private String m_IconHoverText;
      
      /// <summary>
      /// True while TrayIconCallback is running, and cleared in its finally block.
      /// </summary>
      private bool m_AnimationHandlerActive;
      private CountdownTimer m_pIconReloadTimer;

      /// <summary>
      /// Line tables whose X1,Y1 and X2,Y2 are the endpoints passed to DrawLine. They are filled
      /// once by the static constructor and shared by every instance.
      /// </summary>
      private static IntRect[] m_FolderFillLines = new IntRect[25];
      private static Color m_FolderFillGreenColor = Color.FromArgb(153, 231, 67);
      private static Color m_FolderFillYellowColor = Color.FromArgb(255, 255, 0);
      private static Color m_XColor = Color.Red;
      private static Color m_ConnectingColor = Color.White;
      private static Color m_CheckMarkColor = Color.White;
      private static Color m_ExclamationColor = Color.Red;
      private static IntRect[] m_CheckMarkLines = new IntRect[4];
      private static IntRect[] m_ExclamationLines = new IntRect[6];
      private static IntRect[] m_XLines = new IntRect[2];

      /// <summary>
      /// Runs once before first use and fills the line tables that MakeIcon draws. The colour
      /// fields are assigned again here with the same values as their initializers.
      /// </summary>
      static TrayIcon()
         {
         {
         IntRect pTemp = new IntRect(7, 10, 30, 10);
         m_FolderFillLines[0] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 11, 30, 11);
         m_FolderFillLines[1] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 12, 30, 12);
         m_FolderFillLines[2] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 13, 30, 13);
         m_FolderFillLines[3] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 14, 30, 14);
         m_FolderFillLines[4] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 15, 30, 15);
         m_FolderFillLines[5] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 16, 30, 16);
         m_FolderFillLines[6] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(6, 17, 29, 17);
         m_FolderFillLines[7] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(4, 18, 28, 18);
         m_FolderFillLines[8] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(4, 19, 28, 19);
         m_FolderFillLines[9] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(4, 20, 28, 20);
         m_FolderFillLines[10] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(3, 21, 28, 21);
         m_FolderFillLines[11] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(3, 22, 26, 22);
         m_FolderFillLines[12] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(3, 23, 26, 23);
         m_FolderFillLines[13] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(3, 24, 26, 24);
         m_FolderFillLines[14] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(5, 2, 12, 2);
         m_FolderFillLines[15] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(4, 3, 12, 3);
         m_FolderFillLines[16] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(2, 5, 15, 5);
         m_FolderFillLines[17] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(2, 6, 28, 6);
         m_FolderFillLines[18] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(2, 7, 28, 7);
         m_FolderFillLines[19] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(2, 8, 28, 8);
         m_FolderFillLines[20] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(2, 9, 2, 20);
         m_FolderFillLines[21] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(3, 9, 3, 17);
         m_FolderFillLines[22] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(4, 9, 4, 13);
         m_FolderFillLines[23] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(5, 9, 5, 10);
         m_FolderFillLines[24] = pTemp;
         }
         m_FolderFillGreenColor = Color.FromArgb(153, 231, 67);
         m_FolderFillYellowColor = Color.FromArgb(255, 255, 0);
         m_XColor = Color.Red;
         m_ConnectingColor = Color.White;
         m_CheckMarkColor = Color.White;
         m_ExclamationColor = Color.Red;
         {
         IntRect pTemp = new IntRect(9, 15, 15, 21);
         m_CheckMarkLines[0] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(15, 21, 25, 11);
         m_CheckMarkLines[1] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(9, 13, 15, 19);
         m_CheckMarkLines[2] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(15, 19, 25, 9);
         m_CheckMarkLines[3] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(15, 19, 15, 20);
         m_ExclamationLines[0] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(16, 19, 16, 20);
         m_ExclamationLines[1] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(17, 19, 17, 20);
         m_ExclamationLines[2] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(15, 11, 15, 17);
         m_ExclamationLines[3] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(16, 11, 16, 17);
         m_ExclamationLines[4] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(17, 11, 17, 17);
         m_ExclamationLines[5] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(1, 27, 5, 31);
         m_XLines[0] = pTemp;
         }
         {
         IntRect pTemp = new IntRect(1, 31, 5, 27);
         m_XLines[1] = pTemp;
         }
         }

      }

}
