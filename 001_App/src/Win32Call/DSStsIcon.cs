/*
 * Maps a processing stage to a 16x16 icon loaded from the resources of the module handle m_hInst,
 * and keeps the last icon so that a repeated stage reuses it; Main can hold one shared instance.
 */
using System;
using System.Drawing;
using App.Messaging;

namespace Win32Call
{
internal class DSStsIcon
   {
   public static DSStsIcon Main
      {
      get 
         {
         return m_pInst;
         }
      set 
         {
         m_pInst = value;
         }
      }

   // Constructor/destructor.
   public DSStsIcon(Int64 hInst)
      {
      m_hInst = hInst;
      m_pCurIcon = null;
      m_PrevResourceId = 0;
     
     return;
      }

   // Icon handling
   public Icon GetIcon(ProcessingStage DSSts)
      {
      UInt32 ResourceId;

      // Only stsPending selects 1179; stsOk, stsNoCmd and any other value all share 1180.
      switch(DSSts)
         {
         case ProcessingStage.stsOk:
            ResourceId = 1180;
            break;
         case ProcessingStage.stsPending:
            ResourceId = 1179;
            break;
         case ProcessingStage.stsNoCmd:
         default:
            ResourceId = 1180;
            break;
         }

      // m_PrevResourceId starts at 0, so the first call always loads. Ok followed by NoCmd gives
      // 1180 both times and returns the same Icon object.
      if(ResourceId != m_PrevResourceId)
         {
         m_PrevResourceId = ResourceId;
         IntPtr pv = NativeMethods.LoadImage(new IntPtr(m_hInst), new IntPtr((int)ResourceId), NativeMethods.IMAGE_ICON, 16, 16, 0);
         m_pCurIcon = TrayIcon.DisposeIcon(m_pCurIcon);
         IntPtr Ref = pv;
         m_pCurIcon = TrayIcon.CreateIconFromHandle(Ref);
         }
      return m_pCurIcon;
      }

   // Class data
   protected static DSStsIcon m_pInst = null;

   protected Icon m_pCurIcon;
   protected Int64 m_hInst;
   protected UInt32 m_PrevResourceId;

   }

}
