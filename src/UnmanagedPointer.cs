using System;
using System.Runtime.InteropServices;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    /// <summary>
    /// Hält einen nicht verwalteten Speicherblock und gibt ihn beim Dispose mit der
    /// Methode frei, mit der er angelegt wurde.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr _Pointer;
        private readonly AllocMethod _AllocMethod;

        public UnmanagedPointer(IntPtr xPointer, AllocMethod xAllocMethod)
        {
            _Pointer = xPointer;
            _AllocMethod = xAllocMethod;
        }

        public static explicit operator IntPtr(UnmanagedPointer xPointer)
        {
            return xPointer._Pointer;
        }

        public void Dispose()
        {
            if (_Pointer == IntPtr.Zero) return;
            if (_AllocMethod == AllocMethod.HGlobal)
            {
                Marshal.FreeHGlobal(_Pointer);
            }
            else
            {
                Marshal.FreeCoTaskMem(_Pointer);
            }
            _Pointer = IntPtr.Zero;
        }
    }
}
