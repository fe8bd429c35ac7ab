// STAND-IN: the declaration of the Windows Script Host shortcut interface, which the interop
// assembly generated from the Windows Script Host type library (wshom.ocx) would hold; that
// type library is no package. Only the members the project calls are declared; the _VtblGap
// entries keep the places of the others in the COM interface, so the calls reach the right
// methods on Windows. COM does not exist under Mono.
using System;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{

    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWshShortcut
    {
        void _VtblGap1_1();

        String Arguments { get; set; }

        String Description { get; set; }

        void _VtblGap2_5();

        String TargetPath { get; set; }

        void _VtblGap3_2();

        String WorkingDirectory { get; set; }

        void _VtblGap4_1();

        void Save();
    }

} // IWshRuntimeLibrary namespace
